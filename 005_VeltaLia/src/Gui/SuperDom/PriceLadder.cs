/*
 * Shows one instrument as a column of tick-spaced price rows and lets the user place, resize, move
 * and cancel orders on one account from those rows and from quick-button labels. Setting Account
 * and Instrument subscribes to order, position and account events and picks a market data stream,
 * plus a depth stream for stocks. LoadPrices then assigns row prices, and ResetDisplay repaints
 * quotes, depth, daily high and low, working orders, average entry and PnL. Quotes are painted as
 * they arrive by UpdateMarketData or, when that returns early, later by RepaintMarketData. Row
 * clicks arrive as OrderChange events, and Save, Restore and Copy carry the settings.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Strategy;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.SuperDom
{
	/// <summary>
	/// Represents a super dom type of UI control.
	/// <para>When placing orders from a super dom type of price ladder the following rules apply:</para>
	/// <para>- Left mouse button: Submit or modify limit order above/below the current market</para>
	/// <para>- Middle mouse button: Submit or modify stop or stop limit order above / below the current market</para>
	/// <para>- Hot key Alt plus left mouse button: Submit market order in the direction indicated by the selected mouse button</para>
	/// <para>- Hot Key Shift plus left mouse button: Submit stop order in the direction indicated by the selected mouse button</para>
	/// <para>- Hot Key Ctrl plus left mouse button: Submit stop limit order in the direction indicated by the selected mouse button</para>
	/// <para>- Hot Key Alt plus middle mouse button: Submit market order in the opposite direction indicated by the selected mouse button</para>
	/// <para>- Hot Key Ctrl plus middle mouse button: Submit stop order in the opposite direction indicated by the selected mouse button</para>
	/// <para>- Hot Key Shift plus middle mouse button: Submit stop limit order in the direction indicated by the selected mouse button</para>
	/// </summary>
	/// <remarks>
	/// <para>If an active order exists for the price row targetted with either the left or middle mouse buttons the order will be moved to price row clicked if clicked on a valid price row.</para>
	/// <para>Modifying an order to match current bid or ask prices will automatically update the order to fill as a marketable order.</para>
	/// </remarks>
	[TypeConverter(typeof(PriceLadderConverter))]
	public class PriceLadder : UserControl, ICloneable
	{
		#region Variables

		private System.ComponentModel.Container components = null;
		private Account account;
		private bool advanced;
		/// <summary>
		/// Set while a currency quote from one of the providers listed in UpdateMarketData shows
		/// ask equal to bid; when the two separate again the ladder is reloaded and the flag is
		/// cleared.
		/// </summary>
		private bool askIsBid;
		private Color askPriceForeColor = Color.DarkGreen;
		/// <summary>
		/// Row currently marked as the average entry; UpdateAverageEntry clears the mark on it
		/// before marking another row, and ResetDisplay forgets it.
		/// </summary>
		private PriceLadderRow averageEntryRow;
		private AtmStrategySelectionMode atmStrategySelectionMode = AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission;
		private bool autoCenter = true;
		private Color bidPriceForeColor = Color.Blue;
		private Color buyColumnBackColor = Color.Gainsboro;
		private CaptionDisplay captionDisplay;
		private VeltaLia.Cbi.Currency currency = VeltaLia.Cbi.Currency.UsDollar;
		/// <summary>
		/// Each current...Row field points at the one row holding that marker, so an update can
		/// unmark the old row without scanning all rows; ResetDisplay nulls them all after
		/// resetting every row.
		/// </summary>
		private PriceLadderRow currentAskRow;
		private PriceLadderRow currentBidRow;
		private PriceLadderRow currentDailyHighRow;
		private PriceLadderRow currentDailyLowRow;
		private PriceLadderRow currentLastRow;
		private Color dailyHighColor = Color.PaleGreen;
		private Color dailyLowColor = Color.LightSteelBlue;
		/// <summary>
		/// When set, the ladder follows the ask: each ask change reloads prices around the ask plus
		/// dynamicScrollReference ticks.
		/// </summary>
		private bool @dynamic;
		/// <summary>
		/// Tick offset from the ask used in dynamic mode; DoScroll moves it by one per step, and
		/// FocusPrice and the Dynamic setter put it back to zero.
		/// </summary>
		private int dynamicScrollReference;
		private bool displayLastWithPrice = true;
		private EntryParameters entryParameters;
		private Color entryPriceBackColor = Color.BurlyWood;
		private Font font = new Font("Microsoft Sans Serif ",8);
		private Color foreColor = Color.Black;
		private Color highLightColor = Color.PaleGoldenrod;
		/// <summary>
		/// While held, rows stop following quotes; holdReferencePrice is the price captured when
		/// hold began, against which lbl3R1 shows how far the last trade has moved.
		/// </summary>
		private bool hold = false;
		private Color holdColor = Color.Yellow;
		private double holdReferencePrice = 0;
		/// <summary>
		/// False until a first price has laid out the rows; while false, the first ask, bid or last
		/// price received triggers LoadPrices instead of a normal update.
		/// </summary>
		private bool initialized;
		private Instrument instrument;
		/// <summary>
		/// Target of CancelOrder and ModifyOrderPrice(int); set from PendingSubmit events and by
		/// ResetDisplay, and cleared when that order terminates or when the account, instrument or
		/// strategy changes.
		/// </summary>
		private VeltaLia.Cbi.Order lastSubmittedOrder;
		private Color lastPriceBackColor = Color.Yellow;
		private Color limitOrderBackColor = Color.Cyan;
		private Label lblBuyQtyMarket, lblBuyAsk, lblBuyBid, lblBuyMarket, lblBuyCancelMarket, lblProfitLoss, 
					  lblSellAsk, lblSellBid, lblSellMarket, lblSellQtyMarket, lblSellCancelMarket;
		/// <summary>
		/// Prices of the bottom and top rows and their tick counts, all set by LoadPrices. Every
		/// price-to-row mapping first checks the tick range, then indexes rows by (upperPrice -
		/// price) / TickSize, since row 0 holds the highest price.
		/// </summary>
		private double lowerPrice;
		private int lowerPriceTicks;
		/// <summary>
		/// Live market orders, shown only as per-side quantities beside the quick buttons and never
		/// on a price row.
		/// </summary>
		private OrderCollection marketOrders = new OrderCollection();
		private MarketData marketData;
		private MarketDepth marketDepth;
		/// <summary>
		/// Maps each order drawn on a row to that row, so a price change can remove the order from
		/// the old row before it is added to the new one.
		/// </summary>
		private Hashtable order2PriceLadderRow = new Hashtable();
		private AtmStrategy strategy;
		private Position position;
		/// <summary>
		/// Last seen inside quotes and trade price; comparing against them lets the update paths
		/// skip reloads, depth redraws and PnL work when the price did not move.
		/// </summary>
		private double priorAskPrice;
		private double priorBidPrice;
		private double priorLastPrice;
		private CalculationMode parameterType = CalculationMode.Ticks;
		private PerformanceUnit performanceUnit = PerformanceUnit.Points;
		private Color priceColumnBackColor = Color.White;
		private Color profitTargetBackColor = Color.Lime;
		/// <summary>
		/// Orders picked up by a first click for moving; while non-null, the next row click moves
		/// them instead of placing a new order. Deselect sets it back to null.
		/// </summary>
		private OrderCollection ordersToModify;
		/// <summary>
		/// Live orders of the current account and instrument, filled from the account when Account
		/// or Instrument is set and kept current by account_OrderStatus; every enumeration here
		/// locks it first.
		/// </summary>
		private OrderCollection ordersWorking = new OrderCollection();
		private bool relocateCenterButton;
		/// <summary>
		/// Counts RepaintMarketData passes; the pass at 40 forces a full depth refresh and restarts
		/// the count.
		/// </summary>
		private int repaintCounter;
		/// <summary>
		/// Market order placed by Reverse; while non-null a new Reverse call is ignored, and
		/// account_OrderStatus clears it when the order terminates.
		/// </summary>
		private Order reverseOrder;
		private int scaleQuantity = 0;
		private Color sellColumnBackColor = Color.Gainsboro;
		/// <summary>
		/// Orders on the row under the mouse, set by RowEntered and cleared by RowLeave.
		/// </summary>
		private OrderCollection selectedOrders;
		/// <summary>
		/// Tick count of the row from which ordersToModify were picked; a second click on that same
		/// row moves nothing.
		/// </summary>
		private int selectedPriceTicks;
		private Color simulationBackColor = Color.SlateGray;
		private bool showDailyHighLow;
		private bool showDepth = true;
		private bool showDepthTotal;
		/// <summary>
		/// Earliest time the cumulative depth total may be redrawn from the unchanged-inside-quote
		/// path of RepaintMarketData; each such redraw pushes it 200 milliseconds ahead.
		/// </summary>
		private DateTime showDepthTotalUiNextUpdate = VeltaLia.Cbi.Globals.MinDate;
		private bool showQuickButtons;
		private bool showRealizedProfitLoss;
		/// <summary>
		/// Passed as VolumeTrigger to the SimulatedStop built by CreateOrderAndStrategy, except in
		/// the ECbot case where 0 is used.
		/// </summary>
		private int simulatedOrderVolumeTrigger;
		private bool singleClick;
		/// <summary>
		/// Held as text so it can be 'Off' as well as a tick count; this class only stores and
		/// persists it.
		/// </summary>
		private string stopLimitOffset = "Off";
		private Color stopLimitOrderBackColor = Color.Violet;
		private Color stopLossBackColor = Color.Red;
		private bool stopMarketDefault;
		private Color stopMarketOrderBackColor = Color.Pink;
		private bool useStopMarket = true;
		private PriceLadderRows priceLadderRows1;
		private QuantitySelector quantitySelector1;
		/// <summary>
		/// Set by UpdateMarketData and by depth changes at levels 1 to 4; RepaintMarketData
		/// repaints only when it is set or on the 40th pass, then clears it.
		/// </summary>
		private bool updateRequired;
		private double upperPrice;
		private int upperPriceTicks;

		#endregion

		/// <summary>
		/// Constructs an instance SuperDom type of price ladder.
		/// </summary>
		public PriceLadder()
		{
			// InitializeComponent creates priceLadderRows1 and quantitySelector1, which every
			// later line depends on.
			InitializeComponent();

			// Attached before SetDisplayRows so that any resize that call causes reaches
			// priceLadderRows1_SizeChanged, which is where rows receive their event handlers,
			// quantity selector and colors.
			priceLadderRows1.SizeChanged += new EventHandler(priceLadderRows1_SizeChanged);

			priceLadderRows1.SetDisplayRows(23);

			// The labels are owned by priceLadderRows1; these fields are local references so the
			// handlers and setters below can compare sender against them.
			lblBuyAsk = priceLadderRows1.lblBuyAsk;
			lblBuyBid = priceLadderRows1.lblBuyBid;
			lblBuyMarket = priceLadderRows1.lblBuyMarket;
			lblBuyQtyMarket = priceLadderRows1.lblBuyQtyMarket;
			lblBuyCancelMarket = priceLadderRows1.lblBuyCancelMarket;
			lblProfitLoss = priceLadderRows1.lblProfitLoss;
			lblSellAsk = priceLadderRows1.lblSellAsk;
			lblSellBid = priceLadderRows1.lblSellBid;
			lblSellMarket = priceLadderRows1.lblSellMarket;
			lblSellQtyMarket = priceLadderRows1.lblSellQtyMarket;
			lblSellCancelMarket = priceLadderRows1.lblSellCancelMarket;

			// lblBuyMarket and lblSellMarket share one MouseDown handler with the four bid and ask
			// labels; the handler tells them apart by sender and by the label text that
			// QuickButton sets.
			lblBuyMarket.MouseDown += new MouseEventHandler(lblQuickButtons_MouseDown);
			lblBuyMarket.MouseEnter += new EventHandler(lbl_MouseEnter);
			lblBuyMarket.MouseLeave += new EventHandler(market_MouseLeave);
			
			// Both cancel-market labels share lblCancelMarket_Click, which picks the side of
			// orders to cancel by which label sent the click.
			lblBuyCancelMarket.Click += new EventHandler(lblCancelMarket_Click);
			lblSellCancelMarket.Click += new EventHandler(lblCancelMarket_Click);
			lblBuyCancelMarket.MouseEnter += new EventHandler(lblCancelMarket_MouseEnter);
			lblBuyCancelMarket.MouseLeave += new EventHandler(lblCancelMarket_MouseLeave);
			lblSellCancelMarket.MouseEnter += new EventHandler(lblCancelMarket_MouseEnter);
			lblSellCancelMarket.MouseLeave += new EventHandler(lblCancelMarket_MouseLeave); 

			lblSellMarket.MouseDown += new MouseEventHandler(lblQuickButtons_MouseDown);
			lblSellMarket.MouseEnter += new EventHandler(lbl_MouseEnter);
			lblSellMarket.MouseLeave += new EventHandler(market_MouseLeave);
			priceLadderRows1.lblClose.MouseDown += new MouseEventHandler(lblClose_MouseDown);
			priceLadderRows1.lblReverse.MouseDown += new MouseEventHandler(lblReverse_MouseDown);
			priceLadderRows1.lblCollapse.Click += new EventHandler(lblCollapse_Click);
			priceLadderRows1.lblCenter.Click += new EventHandler(lblCenter_Click);
			priceLadderRows1.lblCancelBuys.Click += new EventHandler(lblCancel_Click);
			priceLadderRows1.lblCancelSells.Click += new EventHandler(lblCancel_Click);
			priceLadderRows1.lblCancelBuys.MouseEnter += new EventHandler(lblCancel_MouseEnter);
			priceLadderRows1.lblCancelSells.MouseEnter += new EventHandler(lblCancel_MouseEnter);
			priceLadderRows1.lblClose.MouseEnter += new EventHandler(lbl_MouseEnter);
			priceLadderRows1.lblReverse.MouseEnter += new EventHandler(lbl_MouseEnter);
			priceLadderRows1.lblCenter.MouseEnter += new EventHandler(lbl_MouseEnter);
			priceLadderRows1.lblCollapse.MouseEnter += new EventHandler(lbl_MouseEnter);
			priceLadderRows1.lblCancelBuys.MouseLeave += new EventHandler(lblCancel_MouseLeave);
			priceLadderRows1.lblCancelSells.MouseLeave += new EventHandler(lblCancel_MouseLeave);
			priceLadderRows1.lblReverse.MouseLeave += new EventHandler(lbl_MouseLeave);
			priceLadderRows1.lblClose.MouseLeave += new EventHandler(lbl_MouseLeave);
			priceLadderRows1.lblCenter.MouseLeave += new EventHandler(lbl_MouseLeave);
			priceLadderRows1.lblCollapse.MouseLeave += new EventHandler(lbl_MouseLeave);
			priceLadderRows1.lblCancelBuys.MouseEnter += new EventHandler(lblCancel_MouseEnter);
			priceLadderRows1.lblCancelSells.MouseEnter += new EventHandler(lblCancel_MouseEnter);
			priceLadderRows1.lblBuyAsk.MouseDown += new MouseEventHandler(lblQuickButtons_MouseDown);
			priceLadderRows1.lblBuyBid.MouseDown += new MouseEventHandler(lblQuickButtons_MouseDown);
			priceLadderRows1.lblSellAsk.MouseDown += new MouseEventHandler(lblQuickButtons_MouseDown);
			priceLadderRows1.lblSellBid.MouseDown += new MouseEventHandler(lblQuickButtons_MouseDown);
			priceLadderRows1.lblBuyAsk.MouseEnter += new EventHandler(lbl_MouseEnter);
			priceLadderRows1.lblBuyBid.MouseEnter += new EventHandler(lbl_MouseEnter);
			priceLadderRows1.lblSellAsk.MouseEnter += new EventHandler(lbl_MouseEnter);
			priceLadderRows1.lblSellBid.MouseEnter += new EventHandler(lbl_MouseEnter);
			priceLadderRows1.lblBuyAsk.MouseLeave += new EventHandler(market_MouseLeave);
			priceLadderRows1.lblBuyBid.MouseLeave += new EventHandler(market_MouseLeave);
			priceLadderRows1.lblSellAsk.MouseLeave += new EventHandler(market_MouseLeave);
			priceLadderRows1.lblSellBid.MouseLeave += new EventHandler(market_MouseLeave);
			priceLadderRows1.lblHold.Click += new EventHandler(lblHold_Click);
			priceLadderRows1.lblAddTarget.MouseDown += new MouseEventHandler(lblAddTarget_MouseDown);
			priceLadderRows1.lblRemoveTarget.MouseDown += new MouseEventHandler(lblRemoveTarget_MouseDown);
			priceLadderRows1.lblAddTarget.MouseEnter += new EventHandler(lblAdd_MouseEnter);
			priceLadderRows1.lblAddTarget.MouseLeave += new EventHandler(lblAdd_MouseLeave);
			priceLadderRows1.lblRemoveTarget.MouseEnter += new EventHandler(lblAdd_MouseEnter);
			priceLadderRows1.lblRemoveTarget.MouseLeave += new EventHandler(lblAdd_MouseLeave);

			lblProfitLoss.Click += new EventHandler(lblProfitLoss_Click);

			// These are static events, so they fire for every account, connection and strategy;
			// the handlers filter by this control's account and instrument, and Dispose detaches
			// them.
			Account.Reset += new EventHandler(account_Reset);
			AtmStrategy.StatusChanged += new StatusChangedEventHandler(OnStrategyStatus);
			Connection.RealTimeDataUpdated += new EventHandler(OnRealTimeUpdated);
		}

		protected override void Dispose(bool disposing)
		{
			font.Dispose();
			// Static subscriptions must be removed explicitly, or the static events would keep
			// referencing this control and calling into it after disposal.
			Account.Reset -= new EventHandler(account_Reset);
			Connection.RealTimeDataUpdated -= new EventHandler(OnRealTimeUpdated);
			StrategyBase.StatusChanged -= new StatusChangedEventHandler(OnStrategyStatus);

			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);

			// Setting Account and Instrument to null runs their setters, which unhook the
			// per-account and per-stream handlers; each try block keeps a failure there from
			// stopping the rest of disposal.
			try { Account = null; }
			catch {}

			try { Instrument = null; }
			catch {}

			Account.Reset -= new EventHandler(account_Reset);
		}

		private void InitializeComponent()
		{
			priceLadderRows1 = new PriceLadderRows();
			quantitySelector1 = new QuantitySelector();
			SuspendLayout();
			// 
			// priceLadderRows1
			// 
			priceLadderRows1.Location = new Point(0, 0);
			priceLadderRows1.Name = "priceLadderRows1";
			priceLadderRows1.Size = new Size(408, 496);
			priceLadderRows1.TabIndex = 0;
			// 
			// quantitySelector1
			// 
			quantitySelector1.LimitOffset = false;
			quantitySelector1.Location = new Point(64, 24);
			quantitySelector1.Name = "quantitySelector1";
			quantitySelector1.Quantity = 1000;
			quantitySelector1.ReverseLayout = false;
			quantitySelector1.Size = new Size(115, 24);
			quantitySelector1.TabIndex = 1;
			quantitySelector1.Visible = false;
			// 
			// PriceLadder
			// 
			Controls.Add(quantitySelector1);
			Controls.Add(priceLadderRows1);
			Name = "PriceLadder";
			Size = new Size(408, 496);
			ResumeLayout(false);
		}

		/// <summary>
		/// Switching accounts unhooks the old account, rebuilds ordersWorking from the new
		/// account's live orders of this instrument, subscribes to it, repaints, applies the hold
		/// or simulation color and picks up an existing position for the PnL label.
		/// </summary>
		public Account Account
		{
			get { return account; }
			set
			{								
				// Unhooking works with new delegate instances because delegates compare equal by
				// target and method, so these remove the handlers attached further down.
				if (account != null)
				{
					ordersWorking.Clear();
					account.OrderStatus -= new OrderStatusEventHandler(account_OrderStatus);
					account.PositionUpdate -= new PositionUpdateEventHandler(account_PositionUpdate);
					account.Strategies.InsertComplete -= new CollectionEventHandler(Strategies_InsertComplete);
					account.AccountUpdate -= new AccountUpdateEventHandler(account_AccountUpdate);
				}

				// Both order references belong to the previous account, so they are dropped before
				// anything else.
				lastSubmittedOrder = null;
				reverseOrder = null;

				// ResetDisplay returns at once when no market data stream exists, so clearing the
				// account leaves the rows untouched in that case.
				if (value == null)
				{
					account = null;
					ResetDisplay();
				}

				else
				{
					if (Instrument != null)
					{
						// Only live orders of this instrument are taken; an order still
						// Initialized counts only when SubmitIfTouched is set, the same filter
						// account_OrderStatus applies to later events.
						lock (value.Orders)
							foreach (VeltaLia.Cbi.Order order in value.Orders)
								if (!order.TerminatedState)
									if (order.Instrument.IsEqual(Instrument))
										if (order.OrderState != OrderState.Initialized || order.SubmitIfTouched)
											ordersWorking.Add(order);
					}

					value.OrderStatus += new OrderStatusEventHandler(account_OrderStatus);
					value.PositionUpdate += new PositionUpdateEventHandler(account_PositionUpdate);
					value.Strategies.InsertComplete += new CollectionEventHandler(Strategies_InsertComplete);
					// The field is assigned before ResetDisplay, which reads Account to repaint
					// orders and position.
					account = value;
					value.AccountUpdate += new AccountUpdateEventHandler(account_AccountUpdate);
					
					ResetDisplay();

					foreach (PriceLadderRow row in priceLadderRows1.displayRows)
						row.Simulation = value.Mode == Mode.Simulation;

					// Hold yellow wins over the simulation color, which wins over the system
					// control color; the Hold setter applies the same rule.
					Color c = Hold ? Color.Yellow : (value.Mode == Mode.Simulation ? SimulationBackColor : SystemColors.Control);
					BackColor = c;
					lblBuyCancelMarket.BackColor = c;
					lblBuyQtyMarket.BackColor = c;
					lblSellCancelMarket.BackColor = c;
					lblSellQtyMarket.BackColor = c;
					priceLadderRows1.lblCancelBuys.BackColor = c;
					priceLadderRows1.lblCancelSells.BackColor = c;
				
					if (!Hold)
						foreach (PriceLadderRow row in priceLadderRows1.displayRows)
							row.Simulation = value.Mode == Mode.Simulation;

					// With no instrument there is no position or PnL to show, so the rest is
					// skipped.
					if (Instrument == null)
						return;


					// The first position on this instrument is used; the bold PnL font and the
					// average entry mark are set up before the PnL is computed.
					foreach (Position p in Account.Positions)
					{
						if (p.Instrument.IsEqual(Instrument))
						{
							position = p;
							lblProfitLoss.Font = new Font(Font, FontStyle.Bold);
							UpdateAverageEntry(p);
							CalculateProfitLoss();
							break;
						}
					}

					// Flat: with ShowRealizedProfitLoss the label shows the account's realized
					// PnL, otherwise the placeholder text from ResetPnLDisplay.
					if (position == null)
					{
						UpdateAverageEntry(null);
						
						if (ShowRealizedProfitLoss)
							CalculateProfitLoss();

						else
						{
							ResetPnLDisplay();
							lblProfitLoss.Font = new Font(Font, FontStyle.Bold);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only realized PnL updates matter; their currency is kept so CalculateProfitLoss formats
		/// the flat-account PnL in it.
		/// </summary>
		private void account_AccountUpdate(object sender, AccountUpdateEventArgs e)
		{
			if (e.ItemType == AccountItem.RealizedProfitLoss)
			{
				currency = e.Currency;
				CalculateProfitLoss();
			}
		}

		/// <summary>
		/// Updates the working orders display.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void account_OrderStatus(object sender, OrderStatusEventArgs e)
		{
			// Events for other instruments, and Initialized orders that are not SubmitIfTouched,
			// are ignored so only orders this ladder can show reach the working list.
			if (Instrument == null)
				return;

			if (!e.Order.Instrument.IsEqual(Instrument))
				return;

			if (e.OrderState == OrderState.Initialized && !e.Order.SubmitIfTouched)
				return;

			// A terminated order releases whichever tracked reference it was, matched by Token;
			// releasing reverseOrder lets Reverse run again.
			if (e.Order.TerminatedState)
			{
				if (lastSubmittedOrder != null && lastSubmittedOrder.Token == e.Order.Token)
					lastSubmittedOrder = null;

				else if (reverseOrder != null && reverseOrder.Token == e.Order.Token)
					reverseOrder = null;
			}

			else if (e.OrderState == OrderState.PendingSubmit && SuperDom.QualifiesAsLastSubmitted(e.Order))
			{
				// An order becomes the last submitted one only when it is also the newest order in
				// the account's list, so a pending submit of an older order does not take over.
				if (Account.Orders[Account.Orders.Count -1].Token == e.Order.Token)
					lastSubmittedOrder = e.Order;
			}

			// Cancelled, Filled and Rejected orders leave the working set; any other state adds
			// the order if absent, so repeated events do not duplicate it.
			if ((e.OrderState == OrderState.Cancelled || e.OrderState == OrderState.Filled || e.OrderState == OrderState.Rejected) && ordersWorking.Contains(e.Order))
				ordersWorking.Remove(e.Order);

			else if (!ordersWorking.Contains(e.Order))
				ordersWorking.Add(e.Order);

			// UpdateOrder repaints the order's row or the market-order labels, then the cancel-all
			// labels are recomputed from the updated working set.
			UpdateOrder(e.Order);
			DisplayCancelAllOrdersLabels();

			// The move selection is dropped when its first order has terminated: the loop breaks
			// at the first live order and otherwise calls Deselect, which sets ordersToModify to
			// null.
			if (ordersToModify != null)
				lock (ordersToModify)
					foreach (Order order in ordersToModify)
					{
						if (!order.TerminatedState)
							break;

						Deselect();
					}
		}

		/// <summary>
		/// Updates the account, instrument and position display stats.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void account_PositionUpdate(object sender, PositionUpdateEventArgs e)
		{
			if (Instrument == null)
				return;

			if (e.Position.Instrument.IsEqual(Instrument))
			{
				// On removal the average entry falls back to the ATM strategy's position only when
				// the mode follows the active strategy and that strategy is not flat; otherwise
				// the mark is cleared.
				if (e.Operation == Operation.Remove)
				{
					UpdateAverageEntry((AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission) || strategy == null || strategy.Position.Quantity == 0 ? null : strategy.Position);
					
					ResetPnLDisplay();

					position = null;
					UpdatePositionDisplay();

					if (ShowRealizedProfitLoss)
						Account.UpdateProfitLoss();
				}

				else
				{
					// The new position is kept, and the average entry prefers the strategy
					// position under the same rule as on removal.
					position = e.position;
					UpdateAverageEntry((AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission) || strategy == null || strategy.Position.Quantity == 0 ? e.Position : strategy.Position);
					CalculateProfitLoss();
					UpdatePositionDisplay();
				}
			}
		}

		/// <summary>
		/// Reset is a static event, so the sender's Id is compared to pick out resets of this
		/// control's account.
		/// </summary>
		private void account_Reset(object sender, EventArgs e)
		{
			if (Account != null && Account.Id == ((Account) sender).Id)
			{
				lastSubmittedOrder = null;
				ordersWorking.Clear();
				ResetDisplay();
			}
		}
		
		/// <summary>
		/// Displays the advanced options section of the SuperDOM.
		/// </summary>
		[Category("General"),
		Description("Displays the advanced options section of the SuperDOM."),
		Gui.Design.DisplayName("Advanced options")]
		public bool Advanced
		{
			// While EntryParameters is attached it owns the value; the field keeps a copy so a
			// value set earlier survives until then.
			get
			{
				if (entryParameters != null)
					return EntryParameters.Advanced;

				return advanced;
			}
			set
			{
				if (EntryParameters != null)
					EntryParameters.Advanced = value;

				advanced = value;
			}
		}

		/// <summary>
		/// Fore color to paint the ask price.
		/// </summary>
		[Category("Color"),
		Description("Fore color to paint the ask price."),
		Gui.Design.DisplayName("Ask price color")]
		public Color AskPriceForeColor
		{
			get { return askPriceForeColor; }
			set 
			{ 
				// Ask and bid colors must differ; a clash is logged and ignored. Copy and Restore
				// set the ask color before the bid color, so a new ask color equal to the current
				// bid color is refused even when the bid color is about to change.
				if (value == bidPriceForeColor)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("SuperDOM: You cannot set the AskPriceForeColor to the same color used by BidPriceForeColor.", LogLevel.Warning, LogCategory.Default));
					return;
				}

				askPriceForeColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.AskPriceForeColor = value;
			}
		}

		/// <summary>
		/// Sets the SuperDOM to only display orders related to a selected ATM Strategy or, determines the behavior of the ATM Strategy control list upon order submission.
		/// </summary>
		[Category("General"),
		Description("Sets the SuperDOM to only display orders related to a selected ATM Strategy or, determines the behavior of the ATM Strategy control list upon order submission."),
		Gui.Design.DisplayName("ATM Strategy selection mode")]
		public AtmStrategySelectionMode AtmStrategySelectionMode
		{
			get { return atmStrategySelectionMode; }
			set 
			{ 
				// The mode decides which orders DisplayOrder lets through and which position is
				// shown, so the display is rebuilt.
				atmStrategySelectionMode = value;

				if (entryParameters != null)
					entryParameters.AtmStrategySelectionMode = value;

				ResetDisplay();
			}
		}


		/// <summary>
		/// Centers the last traded price once it travels outside of the display range.
		/// </summary>
		[Category("General"),
		Description("Centers the last traded price once it travels outside of the display range."),
		Gui.Design.DisplayName("Auto center price")]
		public bool AutoCenter
		{
			get { return autoCenter; }
			set { autoCenter = value; }
		}

		/// <summary>
		/// Fore color to paint the bid price.
		/// </summary>
		[Category("Color"),
		Description("Fore color to paint the bid price."),
		Gui.Design.DisplayName("Bid price color")]
		public Color BidPriceForeColor
		{
			get { return bidPriceForeColor; }
			set 
			{ 
				if (value == askPriceForeColor)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("SuperDOM: You cannot set the BidPriceForeColor to the same color used by AskPriceForeColor.", LogLevel.Warning, LogCategory.Default));
					return;
				}

				bidPriceForeColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.BidPriceForeColor = value;
			}
		}

		/// <summary>
		/// Back color to paint the buy column.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint the buy column."),
		Gui.Design.DisplayName("Buy column color")]
		public Color BuyColumnBackColor
		{
			get { return buyColumnBackColor; }
			set 
			{ 
				buyColumnBackColor = value;

				// Also recolors the three buy-side quick labels, whose MouseLeave handler restores
				// this color.
				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
						row.BuyBackColor = value;

				lblBuyAsk.BackColor = value;
				lblBuyBid.BackColor = value;
				lblBuyMarket.BackColor = value;
			}
		}

		/// <summary>
		/// Calculates and displays profit target currency for the three pnl display modes (currency, percent and ticks).
		/// </summary>
		private void CalculateProfitLoss()
		{
			if (Account == null)
				return;

			double pl = 0;

			// The ATM strategy's position is used only when the mode follows the active strategy
			// and that strategy holds a position; otherwise the account position of this
			// instrument.
			Position p = AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission || strategy == null || strategy.Position.Quantity == 0 ? position : strategy.Position;

			// Flat with ShowRealizedProfitLoss: shows the account's realized PnL in the currency
			// last received by account_AccountUpdate; zero or less is painted red.
			if (p == null && ShowRealizedProfitLoss)
			{
				pl = (double) Account.GetAccountValue(AccountItem.RealizedProfitLoss, currency).Value;
				lblProfitLoss.ForeColor = pl > 0 ? Color.Lime : Color.Red;
				lblProfitLoss.Text = Globals.FormatCurrency(pl, currency);
			}

			else if (p != null && marketData != null)
			{	
				double marketPrice = 0;
				// Non-currency instruments use the last trade when Position.UseLastPrice4PL is
				// set; otherwise a long is valued at the bid and a short at the ask. With no
				// usable price the label is left as it is.
				if (Instrument.MasterInstrument.InstrumentType != InstrumentType.Currency && Position.UseLastPrice4PL)
				{
					if (marketData.Last != null)
						marketPrice = marketData.Last.Price;
					else
						return;
				}

				else if (p.MarketPosition == MarketPosition.Long && marketData.Bid != null)
					marketPrice = marketData.Bid.Price;		

				else if (p.MarketPosition == MarketPosition.Short && marketData.Ask != null)
					marketPrice = marketData.Ask.Price;

				else
					return;

				// GetProfitLoss converts to the selected unit; points are formatted as a price,
				// percent with the culture's P format and currency in the instrument's currency.
				// Zero shows red like a loss.
				pl	= p.GetProfitLoss(marketPrice, PerformanceUnit);
				lblProfitLoss.ForeColor = pl > 0 ? Color.Lime : Color.Red;

				if (PerformanceUnit == PerformanceUnit.Points)
					lblProfitLoss.Text = Instrument.MasterInstrument.FormatPrice(pl);
								
				else if (PerformanceUnit == PerformanceUnit.Percent)
					lblProfitLoss.Text = pl.ToString("P", VeltaLia.Cbi.Globals.CurrentCulture);

				else
					lblProfitLoss.Text = Globals.FormatCurrency(pl, p.Instrument.MasterInstrument.Currency);
			}
		}

		/// <summary>
		/// Cancels the last submitted SuperDOM order.
		/// </summary>
		public void CancelOrder()
		{
			// Only the one remembered order is cancelled; with none, nothing happens.
			if (lastSubmittedOrder != null)
				lastSubmittedOrder.Cancel();
		}

		/// <summary>
		/// Sets the text that will be displayed in the SuperDOM caption bar.
		/// </summary>
		[Category("General"),
		Description("Sets the text that will be displayed in the SuperDOM caption bar."),
		Gui.Design.DisplayName("Caption bar display")]
		public CaptionDisplay CaptionDisplay
		{
			get { return captionDisplay; }
			set 
			{
				// Forwarded to EntryParameters when attached; the field keeps the value the
				// getter, Save and Copy read.
				captionDisplay = value;
				if(EntryParameters != null)
					EntryParameters.CaptionDisplay = value;
			}
		}

		/// <summary>
		/// Constructs a clone of this SuperDOM instance.
		/// </summary>
		/// <returns>Returns the SuperDom control cloned.</returns>
		public object Clone()
		{
			// The clone shares this EntryParameters object and gets the instrument field directly,
			// bypassing the Instrument setter, so it subscribes to no market data until its
			// Instrument is set again.
			PriceLadder p = new PriceLadder();
			p.entryParameters = EntryParameters;
			p.instrument = Instrument;

			// Copy applies every setting through the property setters so the clone's rows pick up
			// the colors and fonts.
			Copy(this, p);

			return p;
		}

		/// <summary>
		/// Flattens the account position on this instrument or, when there is no position, cancels
		/// the account's orders on it.
		/// </summary>
		private void ClosePosition()
		{
			if (Account == null)
				return;

			LogEventArgs.ProcessEventArgs(new LogEventArgs("SuperDOM close position", LogLevel.Information, LogCategory.Default));

			if (position != null)
				position.Close();
			else
				Account.CancelAllOrders(Instrument);
		}

		/// <summary>
		/// strategy true is the middle-button path: it closes the selected ATM strategy, or with
		/// none only warns when the mode does not follow the active strategy. strategy false closes
		/// the account position, except in active-strategy mode with a strategy selected, where
		/// that strategy is closed.
		/// </summary>
		public void ClosePosition(bool strategy)
		{
			if (!strategy && AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				ClosePosition();

			else if (!strategy && Strategy != null)
				this.strategy.CloseStrategy();

			else if (!strategy && Strategy == null)
				ClosePosition();

			else if (strategy && Strategy != null)
				this.strategy.CloseStrategy();

			else if (strategy && Strategy == null && AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				MessageBox.Show((IWin32Window)this, "Please select a strategy to close.", "Warning");
		}

		/// <summary>
		/// Settings go through the public setters so each one reaches the target's rows and labels;
		/// showRealizedProfitLoss is assigned to the field, which skips the PnL recalculation its
		/// setter runs.
		/// </summary>
		internal static void Copy(PriceLadder from, PriceLadder to)
		{
			to.AskPriceForeColor = from.AskPriceForeColor;
			to.Advanced = from.Advanced;
			to.AtmStrategySelectionMode = from.AtmStrategySelectionMode;
			to.AutoCenter = from.AutoCenter;
			to.BidPriceForeColor = from.BidPriceForeColor;
			to.BuyColumnBackColor = from.BuyColumnBackColor;
			to.CaptionDisplay = from.CaptionDisplay;
			to.DailyHighColor = from.DailyHighColor;
			to.DailyLowColor = from.DailyLowColor;
			to.DisplayLastWithPrice = from.DisplayLastWithPrice;
			to.EntryPriceBackColor = from.EntryPriceBackColor;
			
			// A font that cannot be applied is logged, and the remaining settings are still
			// copied.
			try { to.Font = from.Font; }
			catch(Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to set font '" + from.Font + "': " + e.Message, LogLevel.Error)); }
			
			to.ForeColor = from.ForeColor;
			to.HighLightColor = from.HighLightColor;
			to.LastPriceBackColor = from.LastPriceBackColor;
			to.LimitOrderBackColor = from.LimitOrderBackColor;
			to.ParameterType = from.ParameterType;
			to.PerformanceUnit = from.PerformanceUnit;
			to.PriceColumnBackColor = from.PriceColumnBackColor;
			to.PriceLadderRows = from.PriceLadderRows;
			to.ProfitTargetBackColor = from.ProfitTargetBackColor;
			to.RelocateCenterButton = from.RelocateCenterButton;
			to.ScaleQuantity = from.ScaleQuantity;
			to.SellColumnBackColor = from.SellColumnBackColor;
			to.ShowDailyHighLow = from.showDailyHighLow;
			to.ShowDepth = from.ShowDepth;
			to.ShowDepthTotal = from.ShowDepthTotal;
			to.ShowQuickButtons = from.ShowQuickButtons;
			to.showRealizedProfitLoss = from.ShowRealizedProfitLoss;
			to.SimulatedOrderVolumeTrigger = from.SimulatedOrderVolumeTrigger;
			to.SimulationBackColor = from.SimulationBackColor;
			to.SingleClick = from.SingleClick;
			to.StopLimitOffset = from.StopLimitOffset;
			to.StopLimitOrderBackColor = from.StopLimitOrderBackColor;
			to.StopLossBackColor = from.StopLossBackColor;
			to.StopMarketDefault = from.StopMarketDefault;
			to.StopMarketOrderBackColor = from.StopMarketOrderBackColor;
			to.UseStopMarket = from.UseStopMarket;
		}

		private Order CreateOrderAndStrategy(Account account, Instrument instrument, OrderAction action, OrderType orderType, TimeInForce tif, int quantity, double limitPrice, double stopPrice, string oco, string name)
		{							
      	  // A SimulatedStop is used when EntryParameters asks for simulated orders on a stop or
      	  // stop-limit, when a stop-limit's limit sits beyond its stop (buy limit below stop, sell
      	  // limit above), or when a live account's connection lacks native stops for an
      	  // Exchange.ECbot instrument.
      	  if ((orderType == OrderType.Stop && EntryParameters.SimulatedOrder) 
          	 || (orderType == OrderType.StopLimit 
          		 && (EntryParameters.SimulatedOrder 
     			 || (action == OrderAction.Buy && limitPrice < stopPrice)
          		 || (action == OrderAction.Sell && limitPrice > stopPrice)))
          	 || (Account.Mode != Mode.Simulation 
          		 && !Account.Connection.ECbotSupportsStops 
          		 && Instrument.Exchange == VeltaLia.Cbi.Exchange.ECbot 
          		 && (orderType == OrderType.Stop || orderType == OrderType.StopLimit)))
			{					
				// The held order is created Initialized: a stop becomes a market order with no
				// limit price, a stop-limit becomes a limit order at limitPrice, and stopPrice is
				// carried as its stop price.
				SimulatedStop simulatedStop = new SimulatedStop();

				simulatedStop.Orders.Add(account.CreateOrder(instrument, action, 
					orderType == OrderType.Stop ? VeltaLia.Cbi.OrderType.Market : VeltaLia.Cbi.OrderType.Limit, 
					tif, quantity, orderType == OrderType.Stop ? 0 : limitPrice, stopPrice, 0, 0, OrderState.Initialized, null, oco,
					null, null, false, name, null, true, OrderEntry.Manual));

				simulatedStop.Account = account;
				simulatedStop.Instrument = instrument;
				simulatedStop.TriggerPrice = stopPrice;
				// In the ECbot case the volume trigger is 0; otherwise the configured
				// SimulatedOrderVolumeTrigger applies at TriggerPrice.
				simulatedStop.VolumeTrigger = (Account.Mode != Mode.Simulation && (!Account.Connection.ECbotSupportsStops && Instrument.Exchange == Exchange.ECbot) ? 0 : SimulatedOrderVolumeTrigger);
				simulatedStop.Running = true;
				// Callers receive the held order rather than the SimulatedStop, which is already
				// running.
				return simulatedStop.Orders[0];
			}

			// Every other case yields an ordinary account order that is not yet submitted.
			return account.CreateOrder(instrument, action, orderType, tif, quantity, limitPrice, stopPrice, oco, name, OrderEntry.Manual);
		}

		/// <summary>
		/// Back color to paint the daily high price marker.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint the daily high price marker."),
		Gui.Design.DisplayName("Daily high price color")]
		public Color DailyHighColor
		{
			get { return dailyHighColor; }
			set 
			{ 
				dailyHighColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.DailyHighColor = value;
			}
		}

		/// <summary>
		/// Back color to paint the daily low price marker.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint the daily low price marker."),
		Gui.Design.DisplayName("Daily low price color")]
		public Color DailyLowColor
		{
			get { return dailyLowColor; }
			set 
			{ 
				dailyLowColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.DailyLowColor = value;
			}
		}

		/// <summary>
		/// Deselects any SuperDOM orders in a selected state.
		/// </summary>
		public void Deselect()
		{
			// Returns at once with no selection; otherwise clears the selection, the stored row
			// ticks, the move cursor and the full-row highlight set by SubmitModification.
			if (ordersToModify == null)
				return;
	
			ordersToModify = null;
			selectedPriceTicks = 0;
			Cursor = Cursors.Default;

			foreach (PriceLadderRow row in priceLadderRows1.displayRows)
				row.FullRowHighlight = false;
		}

		private void DisplayCancelAllOrdersLabels()
		{
			if (ordersWorking.Count == 0)
			{
				priceLadderRows1.lblCancelBuys.Text = string.Empty;
				priceLadderRows1.lblCancelSells.Text = string.Empty;
				return;
			}

			OrderCollection ocoll = null;

			// With an exit strategy chosen and the mode following the active strategy, only that
			// strategy's orders count, and with no strategy selected both labels stay blank even
			// if other working orders exist.
			if (AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && EntryParameters.cboExitStrategy.Text != "<None>")
			{
				if (strategy != null)
					ocoll = strategy.Orders;

				else
				{
					priceLadderRows1.lblCancelBuys.Text = string.Empty;
					priceLadderRows1.lblCancelSells.Text = string.Empty;
					return;
				}
			}

			else
				ocoll = ordersWorking;

			// One flag per side is set on the first live buy or buy-to-cover and the first live
			// sell or sell-short; an X on a label means lblCancel_Click has something to cancel on
			// that side.
			bool cancelBuysDisplayed  = false;
			bool cancelSellsDisplayed = false;

			lock (ocoll)
			{
				foreach (VeltaLia.Cbi.Order o in ocoll)
				{
					if (!cancelBuysDisplayed)
						if (!o.TerminatedState)
							if (o.OrderAction == OrderAction.Buy || o.OrderAction == OrderAction.BuyToCover)
							{
								cancelBuysDisplayed = true;
								continue;
							}

					if (!cancelSellsDisplayed)
						if (!o.TerminatedState)
							if (o.OrderAction == OrderAction.Sell || o.OrderAction == OrderAction.SellShort)
								cancelSellsDisplayed = true;
				}
			}

			priceLadderRows1.lblCancelBuys.Text = cancelBuysDisplayed ? "X" : string.Empty;
			priceLadderRows1.lblCancelSells.Text = cancelSellsDisplayed ? "X" : string.Empty;
		}

		/// <summary>
		/// Displays the last traded price in the price column when true otherwise last trade is displayed in either the buy or sell column.
		/// </summary>
		[Category("General"),
		Description("Displays the last traded in the price column when true otherwise last trade is displayed in either the buy or sell column."),
		Gui.Design.DisplayName("Last trade displayed in price column")]
		public bool DisplayLastWithPrice
		{
			get { return displayLastWithPrice; }
			set 
			{
				displayLastWithPrice = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.DisplayLastWithPrice = value;
			}
		}


		/// <summary>
		/// Decides whether an order may appear on this ladder. Filtering applies only with an exit
		/// strategy chosen and the mode following the active strategy, and never to orders already
		/// on a row or in the market-order labels, so those can still be updated and removed.
		/// </summary>
		private bool DisplayOrder(Order order)
		{
			if (EntryParameters.cboExitStrategy.Text != "<None>" && AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission
				&& !order2PriceLadderRow.Contains(order) && !marketOrders.Contains(order))
			{
				// With no strategy selected, nothing new is shown in this mode.
				if (Strategy == null)
					return false;

				// Orders of a child strategy named R or r followed by the selected strategy's name
				// are shown as part of it.
				bool isSplitAtmOrder = false;
				lock (Strategy.Strategies)
				    foreach (StrategyBase strategy in Strategy.Strategies)
				    {
						if (strategy.Name == "R" + Strategy.Name || strategy.Name == "r" + Strategy.Name)
							isSplitAtmOrder = strategy.Orders.Contains(order);

				        if (isSplitAtmOrder)
				            return true;
				    }
				    
				
					// Otherwise only close orders, as AtmStrategy.IsClose defines them, and the
					// selected strategy's own orders pass.
					if (!AtmStrategy.IsClose(order) && !Strategy.Orders.Contains(order))
						return false;

					return true;			
			}

			return true;
		}

		/// <summary>
		/// Shifts the ladder one tick per call. In dynamic mode the offset from the ask changes and
		/// prices reload around ask plus offset; otherwise the middle row's price moves one tick
		/// and LoadPrices recenters on it. Example with 23 rows and tick 0.25: middle row 11 at
		/// 100.00, scrolling up reloads around 100.25.
		/// </summary>
		internal void DoScroll(bool up)
		{
			double referencePrice = 0;

			if (Dynamic)
			{
				if (marketData != null && marketData.Ask != null)
				{
					dynamicScrollReference += up ? 1 : -1;
					referencePrice = marketData.Ask.Price + Instrument.MasterInstrument.TickSize * dynamicScrollReference;				
				}

				else
					return;
			}

			else
			{
				// Before any prices are loaded the middle row's price is 0, so nothing scrolls.
				PriceLadderRow row = priceLadderRows1.displayRows[priceLadderRows1.displayRows.Length/2];
				if (row.Price != 0 && Instrument != null)
					referencePrice = up ? row.Price + Instrument.MasterInstrument.TickSize : row.Price - instrument.MasterInstrument.TickSize;
				else
					return;
			}

			LoadPrices(referencePrice);
		}

		/// <summary>
		/// Changing the mode resets the scroll offset; the hold label is visible only in dynamic
		/// mode.
		/// </summary>
		public bool Dynamic
		{
			get { return @dynamic; }
			set 
			{ 
				@dynamic = value;
				dynamicScrollReference = 0;
				priceLadderRows1.lblHold.Visible = value;
			}
		}

		/// <summary>
		/// Must be set before orders are placed: priceLadderRow_OrderChange throws
		/// ArgumentNullException when it is missing, and quantity, time in force, OCO id, strategy
		/// choice and account group all come from it.
		/// </summary>
		public EntryParameters EntryParameters
		{
			set { entryParameters = value; }
			get { return entryParameters; }
		}

		/// <summary>
		/// Back color to paint the entry price.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint the entry price."),
		Gui.Design.DisplayName("Entry price color")]
		public Color EntryPriceBackColor
		{
			get { return entryPriceBackColor; }
			set 
			{ 
				entryPriceBackColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.EntryPriceBackColor = value;
			}
		}

		/// <summary>
		/// Focus the current last traded price.
		/// </summary>
		public void FocusPrice()
		{
			// Recenters on the last trade and resets the dynamic scroll offset; does nothing while
			// held, while the quantity selector is open, or before a last trade exists.
			if (Account == null)
				return;

			if (Instrument != null && marketData != null && marketData.Last != null && !Hold && !QuantitySelector.Visible)
			{
				dynamicScrollReference = 0;
				LoadPrices(marketData.Last.Price);
			}
		}

		/// <summary>
		/// Focus the nearest active stop or target order below the displayed price range.
		/// </summary>
		public void FocusLowerBracketOrder()
		{
			// lowerPriceTicks stays 0 until LoadPrices has run, so without rows there is no
			// search.
			if (Instrument == null || Account == null || lowerPriceTicks == 0)
				return;
			
			double priceRef = lowerPrice;
			double focusPrice = 0;

			// Finds the nearest bracket order below the bottom row: targets are judged by limit
			// price and stops, simulated or native, by stop price, keeping the highest such price
			// under lowerPrice.
			lock (ordersWorking)
				foreach (Order order in ordersWorking)
				{
					if (!order.TerminatedState && order.Instrument.IsEqual(Instrument))
					{
						if (AtmStrategy.IsTarget(order) && order.LimitPrice < priceRef)
						{
							if (focusPrice == 0 || order.LimitPrice >= focusPrice)
								focusPrice = order.LimitPrice;
						}

						else if (AtmStrategy.IsSimStop(order) || AtmStrategy.IsStop(order))
						{
							if (order.StopPrice < priceRef)
							{
								if (focusPrice == 0 || order.StopPrice >= focusPrice)
									focusPrice = order.StopPrice;
							}		
						}
					}
				}

			// With 23 rows, (23 - 1) / 2 is 11, so the reference is 11 ticks above the order;
			// LoadPrices adds another 11 ticks for the top row, which puts the order exactly on
			// the bottom row.
			if (focusPrice != 0 && focusPrice < priceRef)
				LoadPrices(focusPrice + (priceLadderRows1.displayRows.Length - 1) / 2 * Instrument.MasterInstrument.TickSize);
		}

		/// <summary>
		/// Focus the nearest active stop or target order above the displayed price range.
		/// </summary>
		public void FocusUpperBracketOrder()
		{
			// Mirror of FocusLowerBracketOrder: keeps the lowest target or stop price above
			// upperPrice.
			if (Instrument == null || Account == null || upperPrice == 0)
				return;
			
			double priceRef = upperPrice;
			double focusPrice = 0;

			lock (ordersWorking)
				foreach (Order order in ordersWorking)
				{
					if (!order.TerminatedState && order.Instrument.IsEqual(Instrument))
					{
						if (AtmStrategy.IsTarget(order) && order.LimitPrice > priceRef)
						{
							if (focusPrice == 0 || order.LimitPrice <= focusPrice)
								focusPrice = order.LimitPrice;
						}

						else if (AtmStrategy.IsSimStop(order) || AtmStrategy.IsStop(order))
						{
							if (order.StopPrice > priceRef)
							{
								if (focusPrice == 0 || order.StopPrice <= focusPrice)
									focusPrice = order.StopPrice;
							}		
						}
					}
				}

			// Subtracting 11 ticks (with 23 rows) makes the top row, which LoadPrices puts 11
			// ticks above the reference, equal the order's price.
			if (focusPrice != 0 && focusPrice > priceRef)
				LoadPrices(focusPrice - (priceLadderRows1.displayRows.Length - 1) / 2 * Instrument.MasterInstrument.TickSize);
		}

		/// <summary>
		/// Font to draw all text items.
		/// </summary>
		[Category("General"),
		Description("Font to draw all text items."),
		Gui.Design.DisplayName("Font")]
		[TypeConverter(typeof(NTFontConverter))]
		public override Font Font
		{
			get { return font; }
			set 
			{ 
				// Rows and quick labels share this font; the PnL, position and button labels get
				// bold copies and the cancel-all labels a 12-point font of the same family. Each
				// set creates new Font objects for those labels.
				font = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.Font = value;

				lblBuyAsk.Font = value;
				lblBuyBid.Font = value;
				lblBuyMarket.Font = value;
				lblProfitLoss.Font = new Font(value, FontStyle.Bold);
				lblSellAsk.Font = value;
				lblSellBid.Font = value;
				lblSellMarket.Font = value;
				priceLadderRows1.lblAddTarget.Font = value;
				priceLadderRows1.lblRemoveTarget.Font = value;
				priceLadderRows1.lblCancelBuys.Font = new Font(value.FontFamily, 12);
				priceLadderRows1.lblCollapse.Font = new Font(value, FontStyle.Bold);
				priceLadderRows1.lblReverse.Font = new Font(value, FontStyle.Bold);
				priceLadderRows1.lblPosition.Font = new Font(value, FontStyle.Bold);
				priceLadderRows1.lblClose.Font = new Font(value, FontStyle.Bold);
				priceLadderRows1.lblCenter.Font = new Font(value, FontStyle.Bold);
				priceLadderRows1.lblCancelSells.Font = new Font(value.FontFamily, 12);
			}
		}

		/// <summary>
		/// Fore color for fonts in the price ladder.
		/// </summary>
		[Category("Color"),
		Description("Fore color for fonts in the price ladder."),
		Gui.Design.DisplayName("Font color")]
		public override Color ForeColor
		{
			get { return foreColor; } 
			set 
			{ 
				// A label is recolored only while it still carries the old fore color, so a label
				// currently painted a state color, such as the lime or red PnL, keeps it.
				if (lblBuyAsk.ForeColor == foreColor)
					lblBuyAsk.ForeColor = value;
				
				if (lblBuyBid.ForeColor == foreColor)
					lblBuyBid.ForeColor = value;

				if (lblBuyMarket.ForeColor == foreColor)
					lblBuyMarket.ForeColor = value;

				if (lblProfitLoss.ForeColor == foreColor)
					lblProfitLoss.ForeColor = value;
				
				if (lblSellAsk.ForeColor == foreColor)
					lblSellAsk.ForeColor = value;

				if (lblSellBid.ForeColor == foreColor)
					lblSellBid.ForeColor = value;

				if (lblSellMarket.ForeColor == foreColor)
					lblSellMarket.ForeColor = value;

				priceLadderRows1.lbl2R1.ForeColor = value;
				priceLadderRows1.lbl3R1.ForeColor = value;
				priceLadderRows1.lbl4R1.ForeColor = value;
				priceLadderRows1.lblAddTarget.ForeColor = value;
				priceLadderRows1.lblRemoveTarget.ForeColor = value;

				foreColor = value; 

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.ForeColor = value;
			}
		}

		/// <summary>
		/// Tick counts are what the range checks and same-row tests compare.
		/// </summary>
		private int GetTicks(double price)
		{
			return Instrument.MasterInstrument.GetTicks(price);
		}

		/// <summary>
		/// Highlight color.
		/// </summary>
		[Category("Color"),
		Description("Highlight color."),
		Gui.Design.DisplayName("Highlight color")]
		public Color HighLightColor
		{
			get { return highLightColor; }
			set 
			{ 
				highLightColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.HighLightColor = value;
			}
		}

		/// <summary>
		/// Freezes the display to allow placement of orders in an orderly fashion.
		/// </summary>
		public bool Hold
		{
			get { return hold; }
			set
			{
				hold = value;
				Color c;
				// Hold color overrides the simulation color, which overrides the system control
				// color; the parent SuperDom gets the same back color.
				if (value)
					c = holdColor;
				else
					c = account != null ? account.Mode == Mode.Simulation ? SimulationBackColor : SystemColors.Control : SystemColors.Control;

				BackColor = c;
				lblBuyCancelMarket.BackColor = c;
				lblBuyQtyMarket.BackColor = c;
				lblSellCancelMarket.BackColor = c;
				lblSellQtyMarket.BackColor = c;
				priceLadderRows1.lblCancelBuys.BackColor = c;
				priceLadderRows1.lblCancelSells.BackColor = c;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.Hold = value;

				if(Parent is SuperDom)
					((SuperDom)Parent).BackColor = c;

				priceLadderRows1.lblHold.Text = value ? "HELD" : "HOLD";
				priceLadderRows1.lblHold.BackColor = value ? Color.Red : Color.DarkGray;
				priceLadderRows1.lbl2R1.BackColor = value ? Color.White : Color.DarkGray;
				priceLadderRows1.lbl4R1.BackColor = value ? Color.White : Color.DarkGray;
				// On hold the side labels turn white and show bid and ask prices; their text
				// switches to black when the fore color is near white (R, G and B all above 200).
				priceLadderRows1.lbl2R1.ForeColor = value && ForeColor.R > 200 && ForeColor.G > 200 & ForeColor.B > 200 ? Color.Black : ForeColor;
				priceLadderRows1.lbl4R1.ForeColor = value && ForeColor.R > 200 && ForeColor.G > 200 & ForeColor.B > 200 ? Color.Black : ForeColor;
				priceLadderRows1.lbl4R1.Text = value ? (marketData == null || marketData.Ask == null ? "" : marketData.Instrument.MasterInstrument.FormatPrice(marketData.Ask.Price)) : "SELL";
				priceLadderRows1.lbl2R1.Text = value ? (marketData == null || marketData.Bid == null ? "" : marketData.Instrument.MasterInstrument.FormatPrice(marketData.Bid.Price)) : "BUY";
			
				if (value)
				{
					priceLadderRows1.lbl3R1.BackColor = Color.White;
					priceLadderRows1.lbl3R1.Text = "0";
					// The reference for the hold display is the last trade, else the ask, else the
					// bid; with none it keeps its previous value.
					if (marketData != null && marketData.Last != null)
						holdReferencePrice = marketData.Last.Price;
					else if (marketData != null && marketData.Ask != null)
						holdReferencePrice = marketData.Ask.Price;
					else if (marketData != null && marketData.Bid != null)
						holdReferencePrice = marketData.Bid.Price;
				}

				else
				{
					priceLadderRows1.lbl3R1.BackColor = Color.DarkGray;
					priceLadderRows1.lbl3R1.ForeColor = ForeColor;
					// Reassigning RelocateCenterButton restores lbl3R1's CENTER or PRICE text that
					// hold replaced with the change display.
					RelocateCenterButton = relocateCenterButton;

					// Leaving hold reloads the rows around the ask plus scroll offset, catching up
					// with any move made while held.
					if (marketData != null && marketData.Ask != null)
						LoadPrices(marketData.Ask.Price + Instrument.MasterInstrument.TickSize * dynamicScrollReference);

					else
						ResetDisplay();
				}
			}
		}

		public Instrument Instrument
		{
			get { return instrument; }
			set
			{
				// Handlers on the old streams are removed before the fields change, and all
				// per-instrument state (tracked orders, prior prices, selected strategy, working
				// orders) is reset.
				if (marketData != null)
					marketData.MarketDataItem -= new MarketDataItemEventHandler(UpdateMarketData);

				if (marketDepth != null)
					marketDepth.MarketDepthItem -= new MarketDepthItemEventHandler(UpdateMarketDepth);

				instrument = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.Instrument = value;

				lastSubmittedOrder = null;
				reverseOrder = null;
				marketData = null;
				marketDepth = null;
				// Goes through the Strategy setter, which also clears lastSubmittedOrder in
				// active-strategy mode.
				Strategy = null;
				priorAskPrice = 0;
				priorBidPrice = 0;
				priorLastPrice = 0;
				ordersWorking.Clear();

				if (Account != null && value != null)
				{
					lock (Account.Orders)
						foreach (VeltaLia.Cbi.Order order in Account.Orders)
							if (!order.TerminatedState)
								if (order.Instrument.IsEqual(Instrument))
									if (order.OrderState != OrderState.Initialized || order.SubmitIfTouched)
										ordersWorking.Add(order);

					// initialized is cleared so the first price of the new instrument lays out the
					// rows, here or in UpdateMarketData.
					initialized = false;

					Connection connection = null;
					// Picks the first connection that offers market data for this instrument type
					// and is connected or has lost its price connection; for stocks it must also
					// offer market depth unless it is named 'External Data Feed'.
					lock (VeltaLia.Cbi.Globals.Connections)
						foreach (Connection con in VeltaLia.Cbi.Globals.Connections)
							if (Array.IndexOf(con.Features, Feature.MarketData) >= 0 && Array.IndexOf(con.InstrumentTypes, value.MasterInstrument.InstrumentType) >= 0 && (con.PriceStatus == ConnectionStatus.Connected || con.PriceStatus == ConnectionStatus.ConnectionLost))
								if (con.Name == "External Data Feed" || value.MasterInstrument.InstrumentType != InstrumentType.Stock || Array.IndexOf(con.Features, Feature.MarketDepth) >= 0)
								{
									connection = con;
									break;
								}

					if (connection != null)
					{
						marketData = connection.MarketDataStreams[value];
						marketData.MarketDataItem += new MarketDataItemEventHandler(UpdateMarketData);

						// Depth is streamed only for stocks and never from the 'External Data
						// Feed' connection, matching the ShowDepth getter.
						if (ShowDepth && connection.Name != "External Data Feed" && instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
						{
							marketDepth = connection.MarketDepthStreams[value];
							marketDepth.MarketDepthItem += new MarketDepthItemEventHandler(UpdateMarketDepth);
						}
					}

					// Initial layout: dynamic mode centers on the ask when present; otherwise on
					// the last trade, else ask, else bid. With no positive price yet, initialized
					// stays false and the first quote does the layout.
					if (!Hold && !initialized && Dynamic && marketData != null && marketData.Ask != null)
					{
						initialized = true;
						LoadPrices(marketData.Ask.Price);
					}

					else if (!Hold && !initialized && marketData != null)
					{
						double lastPrice = 0;

						if (marketData.Last != null)
							lastPrice = marketData.Last.Price;

						else if (marketData.Ask != null)
							lastPrice = marketData.Ask.Price;

						else if (marketData.Bid != null)
							lastPrice = marketData.Bid.Price;

						if (lastPrice > 0)
						{
							initialized = true;
							LoadPrices(lastPrice);
						}
					}
				}
			}
		}

		/// <summary>
		/// Back color to paint the last traded price.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint the last traded price."),
		Gui.Design.DisplayName("Last trade color")]
		public Color LastPriceBackColor
		{
			get { return lastPriceBackColor; }
			set 
			{ 
				lastPriceBackColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.LastPriceBackColor = value;
			}
		}

		/// <summary>
		/// The add-target label turns green and the remove-target label red on hover; MouseLeave
		/// restores the price column color they share.
		/// </summary>
		private void lblAdd_MouseEnter(object sender, EventArgs e)
		{
			((Label) sender).BackColor = sender.Equals(priceLadderRows1.lblAddTarget) ? Color.LimeGreen : Color.Red;
		}
		
		private void lblAdd_MouseLeave(object sender, EventArgs e)
		{
			((Label) sender).BackColor = PriceColumnBackColor;
		}

		private void lblAddTarget_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && Strategy != null)
				Strategy.AddTarget();
		}
		
		private void lblCancel_Click(object sender, EventArgs e)
		{
			Label l = (Label) sender;

			// An empty label means DisplayCancelAllOrdersLabels found nothing to cancel on that
			// side.
			if (l.Text.Length == 0)
				return;

			if (l.Equals(priceLadderRows1.lblCancelBuys))
			{
				// The working list is copied under the lock and cancelled from the copy, because
				// cancellation can lead account_OrderStatus to remove entries from ordersWorking
				// while the loop runs.
				Order[] orders = null;
				lock (ordersWorking)
				{
					orders = new Order[ordersWorking.Count];
					ordersWorking.CopyTo(orders, 0);
				}

				// In active-strategy mode with a strategy selected, orders outside that strategy
				// are skipped; otherwise every buy-side working order is cancelled. The sell
				// branch below does the same for sells.
				foreach (Order order in orders)
					if (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)
						if (AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && Strategy != null && !Strategy.Orders.Contains(order))
							continue;

						else
							order.Cancel();
			}

			else
			{
				Order[] orders = null;
				lock (ordersWorking)
				{
					orders = new Order[ordersWorking.Count];
					ordersWorking.CopyTo(orders, 0);
				
				}
				foreach (Order order in orders)

					if (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort)
						if (AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && Strategy != null && !Strategy.Orders.Contains(order))
							continue;

						else
							order.Cancel();
			}

			// Any open quantity selector edit is aborted as well.
			if (QuantitySelector.Visible)
				QuantitySelector.Abort();
		}

		private void lblHold_Click(object sender, EventArgs e)
		{
			// Hold cannot change while the quantity selector is open; a message asks the user to
			// finish the edit first.
			if (QuantitySelector.Visible)
			{
				MessageBox.Show("Please complete your order modification before enabling/disabling 'HOLD'", "Warning");
				return;
			}

			Hold = !Hold;
		}

 		private void lbl_MouseEnter(object sender, EventArgs e)
		{
			((Label) sender).BackColor = HighLightColor;
		}

		private void lbl_MouseLeave(object sender, EventArgs e)
		{
			((Label) sender).BackColor = sender.Equals(priceLadderRows1.lbl3R1) ? Color.DarkGray : Color.AntiqueWhite;
		}

		private void lblCancel_MouseEnter(object sender, EventArgs e)
		{
			((Label) sender).Font = new Font("Microsoft Sans Serif", 18, FontStyle.Bold);
		}

		private void lblCancel_MouseLeave(object sender, EventArgs e)
		{
			((Label) sender).Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
		}

		private void lblCancelMarket_Click(object sender, EventArgs e)
		{
			// Cancels every tracked market order on the side of the label clicked; marketOrders
			// only holds orders not yet terminated.
			foreach (Order order in marketOrders)
			{
				if (sender.Equals(lblBuyCancelMarket) && (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover) || 
					sender.Equals(lblSellCancelMarket) && (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort))
					order.Cancel();
			}
		}

		private void lblCancelMarket_MouseEnter(object sender, EventArgs e)
		{
			((Label) sender).Font = new Font(Font.Name, 12, FontStyle.Bold);
		}

		private void lblCancelMarket_MouseLeave(object sender, EventArgs e)
		{
			((Label) sender).Font = new Font(Font, FontStyle.Regular);
		}

		private void lblCenter_Click(object sender, EventArgs e)
		{
			FocusPrice();
		}

		private void lblClose_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				ClosePosition();

			else if (e.Button == MouseButtons.Left && Strategy != null)
				strategy.CloseStrategy();

			else if (e.Button == MouseButtons.Left && Strategy == null)
				ClosePosition();

			else if (e.Button == MouseButtons.Middle && Strategy != null)		
				strategy.CloseStrategy();

			else if (e.Button == MouseButtons.Middle && Strategy == null && AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				MessageBox.Show((IWin32Window)this, "Please select a strategy to close.", "Warning");
		}

		private void lblCollapse_Click(object sender, EventArgs e)
		{
			if (Parent is SuperDom)
			{
				SuperDom skin = (SuperDom) Parent;

				// The text is chosen from the state before the toggle: collapsing shows '<' and
				// expanding shows '>'.
				priceLadderRows1.lblCollapse.Text = skin.Collapsed ? ">" : "<" ;

				skin.Collapsed = !skin.Collapsed;
			}
		}

		private void lblProfitLoss_Click(object sender, EventArgs e)
		{
			// Each click cycles Currency, Percent, Points and back to Currency; the
			// PerformanceUnit setter recalculates the label.
			if (PerformanceUnit == PerformanceUnit.Currency)
				PerformanceUnit = PerformanceUnit.Percent;

			else if (PerformanceUnit == PerformanceUnit.Percent)
				PerformanceUnit = PerformanceUnit.Points;

			else if (PerformanceUnit == PerformanceUnit.Points)
				PerformanceUnit = PerformanceUnit.Currency;
		}

		private void lblQuickButtons_MouseDown(object sender, MouseEventArgs e)
		{
			// Only left clicks with both account and instrument set place orders.
			if (e.Button != MouseButtons.Left || Account == null || Instrument == null)
				return;

			string buttonText = ((Label) sender).Text;

			// The MARKET text comes from the QuickButton setter, which labels lblBuyMarket and
			// lblSellMarket as MARKET, BID or ASK; a market order needs no quote.
			if (buttonText == "MARKET")
				SubmitOrder(sender.Equals(lblBuyMarket) ? OrderAction.Buy : OrderAction.Sell, 0, 0, OrderType.Market);

			else
			{	
				// Priced buttons need a quote; a missing or non-positive bid or ask is logged as a
				// warning instead of placing an order.
				if (marketData == null)
					return;
								
				// For the two configurable labels the text picks the price: BID uses the bid and
				// any other text the ask, each as a limit order on that label's side.
				if (sender.Equals(lblBuyMarket))
				{
					if (buttonText == "BID")
						if (marketData.Bid != null && marketData.Bid.Price > 0)
							SubmitOrder(OrderAction.Buy, marketData.Bid.Price, 0, OrderType.Limit);
						else
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't place order due to missing bid data", LogLevel.Warning, LogCategory.Order));
					
					else
					{
						if (marketData.Ask != null && marketData.Ask.Price > 0)
							SubmitOrder(OrderAction.Buy, marketData.Ask.Price, 0, OrderType.Limit);
						else
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't place order due to missing ask data", LogLevel.Warning, LogCategory.Order));
					}
				}

				else if (sender.Equals(lblSellMarket))
				{
					if (buttonText == "BID")
						if (marketData.Bid != null && marketData.Bid.Price > 0)
							SubmitOrder(OrderAction.Sell, marketData.Bid.Price, 0, OrderType.Limit);
						else
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't place order due to missing bid data", LogLevel.Warning, LogCategory.Order));
					
					else
					{
						if (marketData.Ask != null && marketData.Ask.Price > 0)
							SubmitOrder(OrderAction.Sell, marketData.Ask.Price, 0, OrderType.Limit);
						else
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't place order due to missing ask data", LogLevel.Warning, LogCategory.Order));
					}
				}

				else if (sender.Equals(lblBuyBid))
				{
					// The four fixed labels each place a limit order at their named quote: buy or
					// sell at bid or ask.
					if (marketData.Bid != null && marketData.Bid.Price > 0)
						SubmitOrder(OrderAction.Buy, marketData.Bid.Price, 0, OrderType.Limit);
					else
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't place order due to missing bid data", LogLevel.Warning, LogCategory.Order));
				}

				else if (sender.Equals(lblBuyAsk))
				{
					if (marketData.Ask != null && marketData.Ask.Price > 0)
						SubmitOrder(OrderAction.Buy, marketData.Ask.Price, 0, OrderType.Limit);
					else
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't place order due to missing ask data", LogLevel.Warning, LogCategory.Order));
				}
				
				else if (sender.Equals(lblSellBid))
				{
					if (marketData.Bid != null && marketData.Bid.Price > 0)
						SubmitOrder(OrderAction.Sell, marketData.Bid.Price, 0, OrderType.Limit);
					else
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't place order due to missing bid data", LogLevel.Warning, LogCategory.Order));
				}			
				else if (sender.Equals(lblSellAsk))
				{
					if (marketData.Ask != null && marketData.Ask.Price > 0)
						SubmitOrder(OrderAction.Sell, marketData.Ask.Price, 0, OrderType.Limit);
					else
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't place order due to missing ask data", LogLevel.Warning, LogCategory.Order));
				}
			}
		}

		private void lblReverse_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				Reverse();
		}

		private void lblRemoveTarget_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && Strategy != null)
				Strategy.RemoveTarget();

		}

		/// <summary>
		/// Back color to paint limit orders.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint limit orders."),
		Gui.Design.DisplayName("Limit order color")]
		public Color LimitOrderBackColor
		{
			get { return limitOrderBackColor; }
			set 
			{ 
				limitOrderBackColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.LimitOrderBackColor = value;
			}
		}

		/// <summary>
		/// Loads new prices 
		/// </summary>
		/// <param name="referencePrice"></param>
		private void LoadPrices(double referencePrice)
		{
			// The reference ends up on the middle row: it is raised by half the row count in ticks
			// to give the top row, and each row below is one tick lower. Example: 23 rows, tick
			// 0.25, reference 100.00 gives top row 102.75, row 11 at 100.00 and bottom row 97.25.
			referencePrice += priceLadderRows1.displayRows.Length/2 * Instrument.MasterInstrument.TickSize; 
			
			for (int i = 0; i < priceLadderRows1.displayRows.Length; i++)
				priceLadderRows1.displayRows[i].Price = referencePrice - (i * Instrument.MasterInstrument.TickSize);

			// These range limits and their tick counts are what every Update method tests before
			// mapping a price to a row.
			upperPrice = priceLadderRows1.displayRows[0].Price;
			upperPriceTicks = GetTicks(upperPrice);
			lowerPrice = priceLadderRows1.displayRows[priceLadderRows1.displayRows.Length - 1].Price;
			lowerPriceTicks = GetTicks(lowerPrice);
			
			// Rows now carry different prices, so every marker and order is redrawn from scratch.
			ResetDisplay();
		}

		/// <summary>
		/// Restores the buy or sell column color to a quote label after hover, choosing the side by
		/// sender.
		/// </summary>
		private void market_MouseLeave(object sender, EventArgs e)
		{
			((Label) sender).BackColor = (sender.Equals(lblBuyAsk) || sender.Equals(lblBuyBid) || sender.Equals(lblBuyMarket) ? BuyColumnBackColor : SellColumnBackColor);
		}

		/// <summary>
		/// Modifies the last submitted order outside of double click modification in either the entry, stop or target fields.
		/// </summary>
		/// <param name="modifyType"></param>
		public void ModifyOrderPrice(int modifyType)
		{
			// Applies to the order held in lastSubmittedOrder with the current quote stream; with
			// none, nothing changes.
			if (lastSubmittedOrder != null)
				ModifyOrderPrice(marketData, modifyType, lastSubmittedOrder);
		}

		/// <summary>
		/// Modifies an order outside of double click modification in either the entry, stop or target fields.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="modifyType"></param>
		/// <param name="order"></param>
		public static void ModifyOrderPrice(MarketData data, int modifyType, Order order)
		{
			// Both prices start at 0 and stay 0 for any price the order does not use, so the final
			// assignment writes 0 to it.
			double limitPrice = 0;
			double stopPrice = 0;

			switch (modifyType)
			{
				// Type 0 moves every non-zero price up one tick and type 1 moves it down one tick.
				// Example: limit 100.00, tick 0.25: type 0 gives 100.25, type 1 gives 99.75.
				case 0:

					if (order.limitPrice > 0)
						limitPrice = order.limitPrice + (modifyType == 1 ? -1 : 1) * order.Instrument.MasterInstrument.TickSize;

					if (order.stopPrice > 0)
						stopPrice = order.stopPrice + (modifyType == 1 ? -1 : 1) * order.Instrument.MasterInstrument.TickSize;

					break;
		
				case 1:

					if (order.limitPrice > 0)
						limitPrice = order.limitPrice + (modifyType == 1 ? -1 : 1) * order.Instrument.MasterInstrument.TickSize;

					if (order.stopPrice > 0)
						stopPrice = order.stopPrice + (modifyType == 1 ? -1 : 1) * order.Instrument.MasterInstrument.TickSize;

					break;

				// Any other type reprices a limit order so it fills: a buy goes 15 steps above the
				// ask and a sell 15 steps below the bid, a step being one tick, or 10 ticks for
				// tenth-pip currencies and 2 for half-pip ones.
				default:

					if (order.OrderType != OrderType.Limit)
					{
						MessageBox.Show("Only 'Limit' orders can be modified to fill.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
						break;
					}

					double priceOffset = 1;

					if (order.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency && MasterInstrument.SubPipSupport == SubPipSupport.TenthPip)
						priceOffset = 10;

					else if (order.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency && MasterInstrument.SubPipSupport == SubPipSupport.HalfPip)
						priceOffset = 2;

					if (data != null)
					{
						if (data.Ask != null)			
							if (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)							
								limitPrice = data.Ask.Price;
					
						// A sell takes the bid and flips the offset negative, so its limit goes
						// below the bid.
						if (data.Bid != null)						
							if (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort)
							{
								limitPrice = data.Bid.Price;
								priceOffset = -priceOffset;
							}
					}

					// Example: a buy with ask 1.2000 and tick 0.0001 without sub-pip support gets
					// 1.2000 + 0.0001 × 1 × 15 = 1.2015; a sell is pushed the same distance below
					// the bid.
					if (limitPrice > 0)
						limitPrice += order.Instrument.MasterInstrument.TickSize * priceOffset * 15;

					break;
			}
	
			// Nothing is sent when both prices end at 0, as with a non-limit order in the fill
			// case or with no quotes.
			if (limitPrice > 0 || stopPrice > 0)
			{
				order.LimitPrice = limitPrice;
				order.StopPrice = stopPrice;
				order.Change();
			}
		}

		/// <summary>
		/// RepaintMarketData runs from this periodic event only in CPU-optimized mode, and only
		/// while the stream's connection is absent or not reported as Connected.
		/// </summary>
		private void OnRealTimeUpdated(object sender, EventArgs e) 
		{
			if(Globals.OptimizedCpuPerformance && marketData != null && (marketData.Connection == null || marketData.Connection.Status != ConnectionStatus.Connected))
				RepaintMarketData();
		}

		private void OnStrategyStatus(object sender, StatusChangedEventArgs e)
		{
			// A stopped strategy is released so its orders and position stop driving the display;
			// an ATM strategy started on this account and instrument (recovered at a Connect after
			// the account came) is taken up by a reset.
			if (e.StatusChange == StatusChange.Stopped && Strategy != null && Strategy.Equals(e.Strategy))
				Strategy = null;
			else if (e.StatusChange == StatusChange.Started && Strategy == null && e.Strategy is AtmStrategy && e.Strategy.Account == Account && Instrument != null && Instrument.IsEqual(e.Strategy.Instrument))
				ResetDisplay();
		}

		/// <summary>
		/// Runs once per collection: it unhooks itself, then paints the order inserted into a
		/// SimulatedStop that Strategies_InsertComplete saw while still empty.
		/// </summary>
		private void Orders_InsertComplete(object sender, CollectionEventArgs e)
		{
			((OrderCollection) sender).InsertComplete -= new CollectionEventHandler(Orders_InsertComplete);
			UpdateOrder((Order) e.Value);
		}

		/// <summary>
		/// Sets the input value type to either percent, price or tick based.
		/// </summary>
		[Category("General"),
		Description("Sets the input value type to either percent, price or tick based."),
		Gui.Design.DisplayName("Parameter type")]
		public CalculationMode ParameterType
		{
			// Same pattern as Advanced: EntryParameters owns the value when attached and the field
			// keeps a copy.
			get 
			{ 
				if (EntryParameters != null)
					return EntryParameters.ParameterType;

				return parameterType; 
			}

			set 
			{
				if (EntryParameters != null)
					EntryParameters.ParameterType = value;

				parameterType = value;
			}
		}

		/// <summary>
		/// Calculation method for displaying profit and loss.
		/// </summary>
		[Category("General"),
		Description("Calculation method for displaying profit and loss."),
		Gui.Design.DisplayName("PnL display unit")]
		public PerformanceUnit PerformanceUnit
		{
			get	{ return performanceUnit; }

			set 
			{ 
				// Recomputed at once so the label matches the new unit.
				performanceUnit = value;

				if (Account != null && Instrument != null)
					CalculateProfitLoss();
			}
		}	

		public Position Position
		{
			get { return position; }
		}

		/// <summary>
		/// Back color to paint the price column.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint the price column."),
		Gui.Design.DisplayName("Price column color")]
		public Color PriceColumnBackColor
		{
			get { return priceColumnBackColor; }
			set 
			{ 
				priceColumnBackColor = value;
				
				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.PriceBackColor = value;

				// The add and remove target labels sit in the price column and restore this color
				// on MouseLeave.
				priceLadderRows1.lblAddTarget.BackColor = value;
				priceLadderRows1.lblRemoveTarget.BackColor = value;
			}
		}

		/// <summary>
		/// Submit or modify limit or stop order above/below the current market.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void priceLadderRow_OrderChange(object sender, PriceLadderRowEventArgs e)
		{
			// Throws when EntryParameters is missing; the order paths below read quantity, time in
			// force and strategy choice from it.
			if (EntryParameters == null)
				throw new ArgumentNullException("EntryParameters");			

			if (Account == null || Instrument == null)
				return;

			// The middle button never places a new order here: with SingleClick it moves stops or
			// targets (bracket choice 1 from the price column, 2 from other columns); otherwise it
			// scrolls to the nearest bracket order above or below the bid.
			if (e.MouseButton == MouseButtons.Middle)
			{
				if (SingleClick)
				{
					SingleClickModifyStopsTargets(e.Column == 2 ? 1 : 2, e.Price);
					return;
				}

				if (marketData == null || marketData.Bid == null)
					return;

				if (e.Price >= marketData.Bid.Price)
					FocusUpperBracketOrder();

				else if (e.Price < marketData.Bid.Price)
					FocusLowerBracketOrder();
			}
			
			else
			{
				// No selection pending: remove cancels the row's orders, update goes to
				// SubmitModification or single-click bracket moves, and a click with no orders
				// places a new one. A stop-limit's limit is the clicked price moved LimitOffset
				// ticks in the order's direction; example: buy at 100.00, offset 2, tick 0.25
				// gives limit 100.50, stop 100.00. A limit gets only a limit price, a stop only a
				// stop price.
				if (ordersToModify == null)
				{
					if (e.Operation == Operation.Remove)
						foreach (Order order in e.Orders)
							order.Cancel();

					else if (e.Operation == Operation.Update)
					{
						// Existing orders under the cursor are resized or picked up for moving by
						// SubmitModification; an empty price-column cell with SingleClick moves
						// the first live bracket's stops or targets.
						if (e.Orders != null)
							SubmitModification(sender, e);

						else if (e.Column == 2 && SingleClick && !QuantitySelector.Visible)
							SingleClickModifyStopsTargets(0, e.Price);
					}

					else if (e.Orders == null)
						SubmitOrder(e.Action, e.OrderType == OrderType.StopLimit ?
							e.Action == OrderAction.Buy ? e.Price + e.LimitOffset * Instrument.MasterInstrument.TickSize : e.Price - e.LimitOffset * Instrument.MasterInstrument.TickSize
							: e.OrderType == OrderType.Limit ? e.Price : 0, e.OrderType == OrderType.Limit ? 0 : e.Price, e.OrderType);
				}

				else
				{	
					// With a selection pending, a remove click cancels the row's orders and ends
					// the selection.
					if (e.Operation == Operation.Remove)
					{
						foreach (Order order in e.Orders)
							order.Cancel();

						if (ordersToModify != null)
							ordersToModify.Clear();

						Deselect();
						return;
					}
					
					// The first selected order decides what may be done with the whole selection.
					Order o = ordersToModify[0];

					// Outside the price column the click must be on the selection's side: a
					// buy-side click cannot move sell orders, and the reverse.
					if (e.Column != 2)
					{
						if (e.Action == OrderAction.Buy && (o.OrderAction == OrderAction.Sell || o.OrderAction == OrderAction.SellShort) 
							|| e.Action == OrderAction.Sell && (o.OrderAction == OrderAction.Buy || o.OrderAction == OrderAction.BuyToCover))
							return;
					}

					// Stops and targets move only from the price column, and other orders only
					// from the buy and sell columns; any other combination returns and leaves the
					// selection in place.
					if (e.Column == 2)
					{
						if (!AtmStrategy.IsStop(o) && !AtmStrategy.IsTarget(o) && !AtmStrategy.IsSimStop(o))
							return;
					}

					else if (AtmStrategy.IsStop(o) || AtmStrategy.IsTarget(o) || AtmStrategy.IsSimStop(o))
						return;

					// A click on the row the orders were picked from changes nothing but still
					// ends the selection below.
					if (selectedPriceTicks != Instrument.MasterInstrument.GetTicks(((PriceLadderRow) sender).Price))
					{					
						foreach (Order order in ordersToModify)
						{
							if (order.TerminatedState)
								continue;

							// Initialized orders are held by a SimulatedStop and drawn at their
							// stop price: the stop moves to the clicked price and a limit order
							// keeps its limit-to-stop distance. Example: stop 100.00, limit
							// 100.25, moved to 101.00 gives limit 101.25.
							if (order.OrderState == OrderState.Initialized)
							{
								if (order.OrderType == OrderType.Limit)
								{
									double offset = order.LimitPrice - order.StopPrice;
									order.LimitPrice = e.Price + offset;
								}

								order.StopPrice = e.Price;
							}

							else 
							{
								// Live orders: a stop-limit keeps the absolute distance between
								// limit and stop, placed above the stop for buys and below for
								// sells; a stop has no limit and a limit takes the clicked price.
								// Example: sell stop-limit with stop 99.00, limit 98.75, moved to
								// 98.50 gives limit 98.25.
								order.LimitPrice = order.OrderType == OrderType.StopLimit ? 
									e.Price + ((order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover) ? Math.Abs(order.LimitPrice - order.StopPrice) : -Math.Abs(order.LimitPrice - order.StopPrice)) 
									: order.OrderType == OrderType.Stop ? 0 : e.Price;

								order.StopPrice = order.OrderType == OrderType.Limit ? 0 : e.Price;
							}

							order.Change();
						}
					}

					// The selection ends whether or not anything moved.
					ordersToModify.Clear();
					Deselect();
				}
			}
		}

		/// <summary>
		/// Keeps the orders under the mouse available through the SelectedOrders property.
		/// </summary>
		private void priceLadderRow_RowEntered(object sender, PriceLadderRowEventArgs e)
		{
			selectedOrders = e.Orders;
		}

		private void priceLadderRow_RowLeave(object sender, PriceLadderRowEventArgs e)
		{
			selectedOrders = null;
		}

		/// <summary>
		/// Sets the total number of price rows displayed in the price ladder portion of the SuperDOM.
		/// </summary>
		[Category("General"),
		Description("Sets the total number of price rows displayed in the price ladder portion of the SuperDOM."),
		Gui.Design.DisplayName("Number of price rows")]
		public int PriceLadderRows
		{
			// The row count is the length of displayRows; setting it rebuilds the rows inside
			// priceLadderRows1.
			get { return priceLadderRows1.displayRows.Length; }
			set { priceLadderRows1.SetDisplayRows(value); }
		}

		private void priceLadderRows1_SizeChanged(object sender, EventArgs e)
		{
			// The control's height follows the inner row panel plus a 2-pixel margin.
			Height = priceLadderRows1.Location.Y + priceLadderRows1.Height + 2;

			foreach (PriceLadderRow row in priceLadderRows1.displayRows)
			{
				row.QuantitySelector = quantitySelector1;

				// Removing before adding keeps exactly one subscription per row, as this runs
				// after every resize and the rows may be old or new.
				row.OrderChange -= new PriceLadderRowEventHandler(priceLadderRow_OrderChange);
				row.OrderChange += new PriceLadderRowEventHandler(priceLadderRow_OrderChange);
				row.RowEntered -= new PriceLadderRowEventHandler(priceLadderRow_RowEntered);
				row.RowEntered += new PriceLadderRowEventHandler(priceLadderRow_RowEntered);
				row.RowLeave -= new PriceLadderRowEventHandler(priceLadderRow_RowLeave);
				row.RowLeave += new PriceLadderRowEventHandler(priceLadderRow_RowLeave);

				// Only rows without an instrument get one; every display setting is then pushed so
				// new rows match the others.
				if (row.Instrument == null)
					row.Instrument = Instrument;

				if (Account != null)
					row.Simulation = Account.Mode == Mode.Simulation;

				row.AskPriceForeColor = AskPriceForeColor;
				row.BidPriceForeColor = BidPriceForeColor;
				row.BuyBackColor = BuyColumnBackColor;
				row.DisplayLastWithPrice = DisplayLastWithPrice;
				row.EntryPriceBackColor = EntryPriceBackColor;
				row.Font = Font;
				row.ForeColor = ForeColor;
				row.HighLightColor = HighLightColor;
				row.Hold = Hold;
				row.LastPriceBackColor = LastPriceBackColor;
				row.LimitOrderBackColor = LimitOrderBackColor;
				row.PriceBackColor = PriceColumnBackColor;
				row.ProfitTargetBackColor = ProfitTargetBackColor;
				row.SellBackColor = SellColumnBackColor;
				row.SimulationBackColor = SimulationBackColor;
				row.StopLimitOrderBackColor = StopLimitOrderBackColor;
				row.StopMarketOrderBackColor = StopMarketOrderBackColor;
				row.StopMarketDefault = StopMarketDefault;
			}

			// Recenters on the last trade because the number of visible rows may have changed.
			FocusPrice();
		}

		/// <summary>
		/// Back color to paint the profit target.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint the profit target."),
		Gui.Design.DisplayName("Profit target color")]
		public Color ProfitTargetBackColor
		{
			get { return profitTargetBackColor; }
			set 
			{ 
			
			profitTargetBackColor = value;

			foreach (PriceLadderRow row in priceLadderRows1.displayRows)
				row.ProfitTargetBackColor = value;
			}
		}

		/// <summary>
		/// Quantity selector associated with this SuperDom type of price ladder.
		/// </summary>
		public QuantitySelector QuantitySelector
		{
			get { return quantitySelector1; }
		}

		/// <summary>
		/// Sets the configuration of the buy,sell and market quick button.
		/// </summary>
		public VeltaLia.Data.MarketDataType QuickButton
		{
			set 
			{ 
				// Sets the text of the two configurable quick labels, which
				// lblQuickButtons_MouseDown reads to choose market, bid or ask.
				if (value == MarketDataType.Ask)
				{
					lblBuyMarket.Text = "ASK";
					lblSellMarket.Text = "ASK";
				}

				else if (value == MarketDataType.Bid)
				{
					lblBuyMarket.Text = "BID";
					lblSellMarket.Text = "BID";
				}

				else
				{
					lblBuyMarket.Text = "MARKET";
					lblSellMarket.Text = "MARKET";
				}
			}
		}

		/// <summary>
		/// If true the center button will be relocated to the top center of the price ladder.
		/// </summary>
		[Category("General"),
		Description("If true the center button will be relocated to the top center of the price ladder."),
		Gui.Design.DisplayName("Relocate center button")]
		public bool RelocateCenterButton
		{
			set
			{
				// When set, lbl3R1 acts as the center button, with hover highlight and FocusPrice
				// on click, and lblCenter is hidden; when cleared those handlers are detached and
				// lbl3R1 shows PRICE.
				relocateCenterButton = value;
				priceLadderRows1.lblCenter.Visible = !value;

				priceLadderRows1.lbl3R1.ForeColor = foreColor;

				if (value)
				{
					priceLadderRows1.lbl3R1.MouseEnter += new EventHandler(lbl_MouseEnter);
					priceLadderRows1.lbl3R1.Click += new EventHandler(lblCenter_Click);
					priceLadderRows1.lbl3R1.MouseLeave += new EventHandler(lbl_MouseLeave);
					priceLadderRows1.lbl3R1.Text = "CENTER";
				}

				else
				{
					priceLadderRows1.lbl3R1.MouseEnter -= new EventHandler(lbl_MouseEnter);
					priceLadderRows1.lbl3R1.Click -= new EventHandler(lblCenter_Click);
					priceLadderRows1.lbl3R1.MouseLeave -= new EventHandler(lbl_MouseLeave);
					priceLadderRows1.lbl3R1.Text = "PRICE";
				}
			}
			get { return relocateCenterButton; }
		}

		private void RepaintMarketData()
		{
			// First-time layout: an ask, or else a bid, replaces the last trade as the center
			// price because it is assigned afterwards. With no positive price the pass ends and
			// updateRequired is cleared.
			if (!initialized)
			{
				double price = 0;

				if (marketData.Last != null)
					price = marketData.Last.Price;

				if (marketData.Ask != null)
					price = marketData.Ask.Price;
				else if (marketData.Bid != null)
					price = marketData.Bid.Price;

				if (price > 0)
				{
					initialized = true;
					LoadPrices(price);
				}

				else
				{
					updateRequired = false;
					return;
				}
			}

			// Work happens only when a change was flagged or on the 40th pass; that pass also
			// repaints all depth levels and wipes stale ask and bid volumes near the inside quote.
			repaintCounter++;

			bool updateProfitLoss = false;
			bool depthTotalEraseAndRepaint = false;

			if (updateRequired || repaintCounter == 40)
			{
				// Nothing is painted while the UI is disabled or the control is hidden, and
				// updateRequired then stays set.
				if (!Globals.UIDisabled && Visible)
				{
					if (!Hold)
					{
						// Depth path for each side; a side with fewer than five levels is left as
						// it is.
						if (ShowDepth && marketDepth != null) 
						{
							if (marketDepth.Ask != null)
								lock (marketDepth.Ask)
								{
									// The else below belongs to the price comparison, so it runs
									// when five levels exist and the best ask has moved.
									if (marketDepth.Ask.Count > 4)
										if (priorAskPrice == marketDepth.Ask[0].Price)
										{
											// Unchanged best ask: only volumes change. Its volume
											// is refreshed in place and levels within 4.5 ticks of
											// it are written to their rows: all of levels 1 to 4
											// on every 4th pass and the 40th, only level 4
											// otherwise.
											if (currentAskRow != null)
											{
												if (currentAskRow.AskVolume != marketDepth.Ask[0].Volume)
													currentAskRow.AskVolume = marketDepth.Ask[0].Volume;

												if (repaintCounter == 40)
												{
													// erase the possible remains of the last row that traded (or was taken out)
													int idx = System.Convert.ToInt32((upperPrice - marketDepth.Ask[0].Price) / Instrument.MasterInstrument.TickSize) - 1;
													// A lower row index is a higher price, so idx starts
													// one row above the best ask and steps up four rows,
													// clearing any ask volume there before levels are
													// repainted. Example: upperPrice 102.75, tick 0.25,
													// best ask 100.25 gives index 10, so rows 9 down to
													// 6 are cleared.
													for (int i=0; i<4; i++)
													{
														if (idx >= 0 && idx <= priceLadderRows1.displayRows.Length-1)
															if (priceLadderRows1.displayRows[idx].AskVolume != 0)
																priceLadderRows1.displayRows[idx].AskVolume = 0;
														idx --;
													}
												} 
												
												int bufferIndex = -1;

												for (int i = repaintCounter == 40 || Math.IEEERemainder(repaintCounter, 4) == 0 ? 1 : 4; i < 5; i++)
													if (marketDepth.Ask[i].Price < priorAskPrice + 4.5 * Instrument.MasterInstrument.TickSize)
													{
														bufferIndex = System.Convert.ToInt32((upperPrice - marketDepth.Ask[i].Price) / Instrument.MasterInstrument.TickSize);

														if (bufferIndex >= 0 && bufferIndex <= priceLadderRows1.displayRows.Length-1)
															if (priceLadderRows1.displayRows[bufferIndex].AskVolume != marketDepth.Ask[i].Volume)
																priceLadderRows1.displayRows[bufferIndex].AskVolume = marketDepth.Ask[i].Volume;	
													}

												// The cumulative total is redrawn from this path at
												// most once per 200 milliseconds;
												// showDepthTotalUiNextUpdate is advanced at the end
												// of the pass.
												if (ShowDepthTotal && DateTime.Now >= showDepthTotalUiNextUpdate)
												{
													UpdateDepthTotal(MarketDataType.Ask, false);
													depthTotalEraseAndRepaint = true;
												}
											}

											else for (int i = 1; i < 5; i++)
											{
												// Without a current ask row, levels 1 to 4 are
												// written through UpdateDepth, which ignores prices
												// off the ladder.
												UpdateDepth(marketDepth.Ask[i].Price, marketDepth.Ask[i].Volume, MarketDataType.Ask);
											}
										}

									else
									{
										// Best ask moved: dynamic mode reloads the ladder around
										// the new best ask plus scroll offset; otherwise all ask
										// volumes are cleared and the best ask and levels within
										// 4.5 ticks are repainted.
										if(Dynamic)
											LoadPrices(marketDepth.Ask[0].Price + Instrument.MasterInstrument.TickSize * dynamicScrollReference);
								

										else
										{
											foreach(PriceLadderRow row in priceLadderRows1.displayRows)
												row.AskVolume = 0;
										
											lock(marketDepth.Ask)
											{
												UpdateAsk(marketDepth.Ask[0].Price, marketDepth.Ask[0].Volume);

												for (int i = 1; i < 5; i++)
													if (marketDepth.Ask[i].Price < marketDepth.Ask[0].Price + 4.5 * Instrument.MasterInstrument.TickSize)
														UpdateDepth(marketDepth.Ask[i].Price, marketDepth.Ask[i].Volume, MarketDataType.Ask);
											}

											if (ShowDepthTotal)
												UpdateDepthTotal(MarketDataType.Ask, false);

											// Quote-based PnL needs recomputing when the inside
											// ask moves.
											if (!Position.UseLastPrice4PL || Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
												updateProfitLoss = true;
										}
									
									// Stored only after a move, so the next pass compares against
									// the newly painted best ask.
									priorAskPrice = marketDepth.Ask[0].Price;
									}	
								}
								
							// The bid side mirrors the ask side with indices growing toward lower
							// prices; a moved best bid clears all bid volumes and has no dynamic
							// reload.
							if (marketDepth.Bid != null)
								lock (marketDepth.Bid)
								{
									if (marketDepth.Bid.Count > 4)
										if (priorBidPrice == marketDepth.Bid[0].Price)
										{
											if (currentBidRow != null)
											{
												if (currentBidRow.BidVolume != marketDepth.Bid[0].Volume)
													currentBidRow.BidVolume = marketDepth.Bid[0].Volume;

												if (repaintCounter == 40)
												{
													// erase the possible remains of the last row that traded (or was taken out)
													int idx = System.Convert.ToInt32((upperPrice - marketDepth.Bid[0].Price) / Instrument.MasterInstrument.TickSize) + 1;
													// idx starts one row below the best bid and steps
													// down four rows.
													for (int i=0; i<4; i++)
													{
														if (idx >= 0 && idx <= priceLadderRows1.displayRows.Length-1)
															if (priceLadderRows1.displayRows[idx].BidVolume != 0)
																priceLadderRows1.displayRows[idx].BidVolume = 0;
														idx ++;
													}
												}
												

												int bufferIndex = -1;

												for (int i = repaintCounter == 40 || Math.IEEERemainder(repaintCounter, 4) == 0 ? 1 : 4; i < 5; i++)
													if (marketDepth.Bid[i].Price > priorBidPrice - 4.5 * Instrument.MasterInstrument.TickSize)
													{
														bufferIndex = System.Convert.ToInt32((upperPrice - marketDepth.Bid[i].Price) / Instrument.MasterInstrument.TickSize);

														if (bufferIndex >= 0 && bufferIndex <= priceLadderRows1.displayRows.Length-1)
															if (priceLadderRows1.displayRows[bufferIndex].BidVolume != marketDepth.Bid[i].Volume)
																priceLadderRows1.displayRows[bufferIndex].BidVolume = marketDepth.Bid[i].Volume;				
													}

												if (ShowDepthTotal && DateTime.Now >= showDepthTotalUiNextUpdate)
												{
													UpdateDepthTotal(MarketDataType.Bid, false);
													depthTotalEraseAndRepaint = true;
												}
											}

											else for (int i = 1; i < 5; i++)	
											{
												UpdateDepth(marketDepth.Bid[i].Price, marketDepth.Bid[i].Volume, MarketDataType.Bid);
											}

										}

									else
									{											
										// turn off old volume (could be to the left or the right)

										foreach (PriceLadderRow row in priceLadderRows1.displayRows)
												row.BidVolume = 0;

										lock (marketDepth.Bid)
										{
											UpdateBid(marketDepth.Bid[0].Price, marketDepth.Bid[0].Volume);

											for (int i = 1; i < 5; i++)
												if (marketDepth.Bid[i].Price > marketDepth.Bid[0].Price - 4.5 * Instrument.MasterInstrument.TickSize)
													UpdateDepth(marketDepth.Bid[i].Price, marketDepth.Bid[i].Volume, MarketDataType.Bid);
										}

										if (ShowDepthTotal)
											UpdateDepthTotal(MarketDataType.Bid, false);

										if (!Position.UseLastPrice4PL || Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
											updateProfitLoss = true;
									
										priorBidPrice = marketDepth.Bid[0].Price;
									}
								}
						}

						else
						{	
							// Without depth only the inside quotes are painted; dynamic mode
							// reloads when the ask differs from priorAskPrice.
							if (marketData.Ask != null)
							{
								if(Dynamic && priorAskPrice != marketData.Ask.Price)
									LoadPrices(marketData.Ask.Price + Instrument.MasterInstrument.TickSize * dynamicScrollReference);
							
								else
									UpdateAsk(marketData.Ask.Price, marketData.Ask.Volume);
							}
								
							if (marketData.Bid != null)
							{
								UpdateBid(marketData.Bid.Price, marketData.Bid.Volume);

								if (!Position.UseLastPrice4PL || Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
									if (marketData.Bid != null && marketData.Bid.Price != priorBidPrice)
										updateProfitLoss = true;
							}
						}
					}

					else if (Hold)
					{	
						// While held, UpdateAsk and UpdateBid only write prices into the side
						// labels, so the volume arguments do not matter.
						if (marketData.Ask != null)
							UpdateAsk(marketData.Ask.Price, 0);
						if (marketData.Bid != null)
							UpdateBid(marketData.Bid.Price, 1);
						updateProfitLoss = true;
					}

					if (marketData.Last != null)
					{
						// Held: lbl3R1 shows the last trade's distance from holdReferencePrice,
						// plain and green above it, in parentheses and red below, 0 in black when
						// equal. Example: reference 100.00, last 99.75 shows the price-formatted
						// 0.25 in parentheses.
						if (Hold)
						{
							if (holdReferencePrice != 0)
							{
								if (marketData.Last.Price > holdReferencePrice)
								{
									priceLadderRows1.lbl3R1.Text = Instrument.MasterInstrument.FormatPrice(marketData.Last.Price - holdReferencePrice);
									priceLadderRows1.lbl3R1.ForeColor = Color.DarkGreen;
								}
								else if (marketData.Last.Price < holdReferencePrice)
								{		
									priceLadderRows1.lbl3R1.Text = "(" + Instrument.MasterInstrument.FormatPrice(holdReferencePrice - marketData.Last.Price) + ")";
									priceLadderRows1.lbl3R1.ForeColor = Color.Red;
								}
								else
								{
									priceLadderRows1.lbl3R1.Text = "0";
									priceLadderRows1.lbl3R1.ForeColor = Color.Black;
								}
							}
						}
						else
							UpdateLast(marketData.Last.Price, marketData.Last.Volume);
					
						// Last-based PnL is recomputed only when there is a position or strategy
						// and the trade price changed.
						if (Position.UseLastPrice4PL && Instrument.MasterInstrument.InstrumentType != InstrumentType.Currency)
							if (Position != null || Strategy != null)
								if (priorLastPrice != marketData.Last.Price)
									updateProfitLoss = true;

						priorLastPrice = marketData.Last.Price;
					}

					if (updateProfitLoss)
						CalculateProfitLoss();

					// Daily markers move here only while a marker row is set; a marker that went
					// off the ladder returns through a DailyHigh or DailyLow event, ResetDisplay
					// or the ShowDailyHighLow setter.
					if (ShowDailyHighLow & !Hold)
					{
						if (currentDailyHighRow != null && marketData.DailyHigh != null && currentDailyHighRow.Price != marketData.DailyHigh.Price)
							UpdateDailyHigh(marketData.DailyHigh.Price);

						if (currentDailyLowRow != null && marketData.DailyLow != null && currentDailyLowRow.Price != marketData.DailyLow.Price)
							UpdateDailyLow(marketData.DailyLow.Price);
					}

					// The counter restarts only after a pass that did run at 40.
					if (repaintCounter == 40)
						repaintCounter = 0;

					if (depthTotalEraseAndRepaint)
						showDepthTotalUiNextUpdate = DateTime.Now.AddMilliseconds(200);

					updateRequired = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds every marker from current state: clears rows and tracking maps, re-reads the
		/// inside quote (from depth when shown, else from the quote stream), daily high and low,
		/// working orders, position, average entry, PnL and last trade. Does nothing without a
		/// market data stream.
		/// </summary>
		public void ResetDisplay()
		{
			if (marketData == null)
				return;

			priceLadderRows1.lblCancelBuys.BackColor = BackColor;
			priceLadderRows1.lblCancelSells.BackColor = BackColor;
			// position is nulled here and read again from the account further down, so a closed
			// position does not linger.
			position = null;
			UpdatePositionDisplay();

			priceLadderRows1.lblCancelBuys.Text = string.Empty;
			priceLadderRows1.lblCancelSells.Text = string.Empty;
			order2PriceLadderRow.Clear();
			marketOrders.Clear();
			averageEntryRow = null;
			currentAskRow = null;
			currentBidRow = null;
			currentDailyHighRow = null;
			currentDailyLowRow = null;
			currentLastRow = null;

			foreach (PriceLadderRow row in priceLadderRows1.displayRows)
				row.Reset();

			lblBuyCancelMarket.Text = string.Empty;
			lblBuyQtyMarket.BackColor = lblBuyCancelMarket.BackColor;
			lblBuyQtyMarket.Text = string.Empty;

			lblSellCancelMarket.Text = string.Empty;
			lblSellQtyMarket.BackColor = lblBuyCancelMarket.BackColor;
			lblSellQtyMarket.Text = string.Empty;

			ResetPnLDisplay();

			if (Account != null && Instrument != null)
			{															
				// With an exit strategy selected, an active ATM strategy of this instrument (one
				// recovered at a Connect) is re-adopted after a reset.
				if (Strategy == null && entryParameters.cboExitStrategy.Text != "<None>")		
				{
					lock (Account.Strategies)
						foreach (StrategyBase strategy in Account.Strategies)
							if (strategy is AtmStrategy && strategy.Instrument.IsEqual(Instrument))
							{
								Strategy = (AtmStrategy) strategy;
								break;
							}
				}
				
				// Scans the account's orders newest first and keeps the first live one on this
				// instrument that QualifiesAsLastSubmitted accepts.
				for (int i = EntryParameters.Account.Orders.Count - 1; i >= 0; i--)
				{
					Order o = EntryParameters.Account.Orders[i];
					if (!o.TerminatedState && o.Instrument.IsEqual(Instrument) && SuperDom.QualifiesAsLastSubmitted(o))
					{
						lastSubmittedOrder = o;
						break;
					}
				}

				double askPrice = 0;
				double bidPrice = 0;
				long askVolume = 0;
				long bidVolume = 0;

				// With depth shown, the inside quote comes from level 0 of each depth side;
				// without it, from the quote stream.
				if(ShowDepth && marketDepth != null)
				{
					if (marketDepth.Ask != null)
						lock (marketDepth.Ask)
						{
							if (marketDepth.Ask.Count > 0)
							{	
								askPrice = marketDepth.Ask[0].Price;
								askVolume = marketDepth.Ask[0].Volume;
							}
						}
								
					if (marketDepth.Bid != null)
						lock (marketDepth.Bid)
						{
							if (marketDepth.Bid.Count > 0)
							{
								bidPrice = marketDepth.Bid[0].Price;
								bidVolume = marketDepth.Bid[0].Volume;
							}
						}
				}
				else if(!ShowDepth)
				{	if (marketData.Ask != null)
					{
						askPrice = marketData.Ask.Price;
						askVolume = marketData.Ask.Volume;
					}

					if (marketData.Bid != null)
					{
						bidPrice = marketData.Bid.Price;
						bidVolume = marketData.Bid.Volume;
					}

				}

				// A side with no positive price is left unmarked; otherwise its inside row is
				// marked and, with depth shown, its depth levels are painted too.
				if (askPrice > 0)
				{
					UpdateAsk(askPrice, askVolume);

					if(ShowDepth)
						UpdateDepthSide(MarketDataType.Ask, false);
				}
					
				if (bidPrice > 0)
				{
					UpdateBid(bidPrice, bidVolume);

					if(ShowDepth)
						UpdateDepthSide(MarketDataType.Bid, false);
				}

				if (showDailyHighLow)
				{
					if (marketData.DailyHigh != null)
						UpdateDailyHigh(marketData.DailyHigh.Price);

					if (marketData.DailyLow != null)
						UpdateDailyLow(marketData.DailyLow.Price);
				}

				// Orders are redrawn after the rows were reset, under the lock because
				// account_OrderStatus changes ordersWorking.
				lock (ordersWorking)
					foreach (Order order in ordersWorking)
						UpdateOrder(order);

				DisplayCancelAllOrdersLabels();
					
				// FindByInstrument replaces the position cleared above.
				position = Account.Positions.FindByInstrument(Instrument);
				UpdateAverageEntry(AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission || strategy == null || strategy.Position.Quantity == 0 ? position : strategy.Position);
				UpdatePositionDisplay();
				CalculateProfitLoss();

				if (marketData.Last != null)
					UpdateLast(marketData.Last.Price, marketData.Last.Volume);
			}
		}

		public void ResetPnLDisplay()
		{
			lblProfitLoss.Text = "PnL";
			lblProfitLoss.ForeColor = Color.White;
		}

		internal void Restore(XmlElement element)
		{
			// Reads each setting from the child element of the same name through the property
			// setters. A missing element or unparsable value throws and the catch ends the restore
			// there, so later settings keep their current values; the order of these lines
			// matters.
			try
			{				
				AskPriceForeColor = SerializableColor.FromString(element["AskPriceForeColor"].InnerText);
				Advanced = Convert.ToBoolean(element["Advanced"].InnerText);
				AtmStrategySelectionMode = (AtmStrategySelectionMode) Enum.Parse(typeof(AtmStrategySelectionMode), element["AtmStrategySelectionMode"].InnerText);
				AutoCenter = Convert.ToBoolean(element["AutoCenter"].InnerText);
				BidPriceForeColor = SerializableColor.FromString(element["BidPriceForeColor"].InnerText);
				BuyColumnBackColor = SerializableColor.FromString(element["BuyColumnBackColor"].InnerText);
				CaptionDisplay = (CaptionDisplay) Enum.Parse(typeof(CaptionDisplay), element["CaptionDisplay"].InnerText);
				DisplayLastWithPrice = Convert.ToBoolean(element["DisplayLastWithPrice"].InnerText);
				// The dynamic flag is stored as Juice; without the SuperDom licensed feature the
				// ladder is forced into dynamic mode.
				Dynamic = Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.SuperDom) >= 0 ? Convert.ToBoolean(element["Juice"].InnerText) : true;
				EntryPriceBackColor = SerializableColor.FromString(element["EntryPriceBackColor"].InnerText);
				Font = SerializableFont.FromString(element["Font"].InnerText);
				ForeColor = SerializableColor.FromString(element["ForeColor"].InnerText);
				HighLightColor = SerializableColor.FromString(element["HighLightColor"].InnerText);
				LastPriceBackColor = SerializableColor.FromString(element["LastPriceBackColor"].InnerText);
				LimitOrderBackColor = SerializableColor.FromString(element["LimitOrderBackColor"].InnerText);
				ParameterType = (CalculationMode) Enum.Parse(typeof(CalculationMode), element["ParameterType"].InnerText);
				PerformanceUnit = (PerformanceUnit) Enum.Parse(typeof(PerformanceUnit), element["PerformanceUnit"].InnerText);
				PriceColumnBackColor = SerializableColor.FromString(element["PriceColumnBackColor"].InnerText);
				PriceLadderRows = Convert.ToInt32(element["PriceLadderRows"].InnerText);
				ProfitTargetBackColor = SerializableColor.FromString(element["ProfitTargetBackColor"].InnerText);
				RelocateCenterButton = Convert.ToBoolean(element["RelocateCenterButton"].InnerText);
				ScaleQuantity = Convert.ToInt32(element["ScaleQuantity"].InnerText);
				SellColumnBackColor = SerializableColor.FromString(element["SellColumnBackColor"].InnerText);
				ShowDepth = Convert.ToBoolean(element["ShowDepth"].InnerText);
				ShowDepthTotal = Convert.ToBoolean(element["ShowDepthTotal"].InnerText);
				ShowQuickButtons = Convert.ToBoolean(element["ShowQuickButtons"].InnerText);				
				SimulatedOrderVolumeTrigger = Convert.ToInt32(element["SimulatedOrderVolumeTrigger"].InnerText);
				SimulationBackColor = SerializableColor.FromString(element["SimulationBackColor"].InnerText);
				SingleClick = Convert.ToBoolean(element["SingleClick"].InnerText);
				StopLimitOrderBackColor = SerializableColor.FromString(element["StopLimitOrderBackColor"].InnerText);
				StopLossBackColor = SerializableColor.FromString(element["StopLossBackColor"].InnerText);
				StopMarketDefault = Convert.ToBoolean(element["StopMarketDefault"].InnerText);
				StopMarketOrderBackColor = SerializableColor.FromString(element["StopMarketOrderBackColor"].InnerText);
				UseStopMarket = Convert.ToBoolean(element["UseStopMarket"].InnerText);

				// EntryParameters must be attached; its instrument is looked up by the saved name,
				// and the saved exit strategy is selected only if the combo box lists that string.
				if (element["Instrument"].InnerText.Length > 0)
					EntryParameters.Instrument = Instrument.GetObject(element["Instrument"].InnerText);

				if (element["Strategy"].InnerText.Length > 0)
					foreach (object o  in EntryParameters.cboExitStrategy.Items)
						if (o is string && o.ToString() == element["Strategy"].InnerText)
						{
							EntryParameters.cboExitStrategy.Text = element["Strategy"].InnerText;
							break;
						}

				StopLimitOffset = element["StopLimitOffset"].InnerText;
				DailyHighColor = SerializableColor.FromString(element["DailyHighColor"].InnerText);
				DailyLowColor = SerializableColor.FromString(element["DailyLowColor"].InnerText);
				ShowDailyHighLow = Convert.ToBoolean(element["ShowDailyHighLow"].InnerText);

				ShowRealizedProfitLoss = Convert.ToBoolean(element["ShowRealizedProfitLoss"].InnerText);
			}
			catch {}
		}
		
		/// <summary>
		/// Restores back colors used by the price ladder to the default colors.
		/// </summary>
		public void RestoreDefaultColors()
		{
			// Colors go through the setters so the rows repaint; the ask color is refused only if
			// the current bid color is already DarkGreen.
			AskPriceForeColor = Color.DarkGreen;
			BidPriceForeColor = Color.Blue;

			BuyColumnBackColor = Color.Gainsboro;
			DailyHighColor = Color.DarkOliveGreen;
			DailyLowColor = Color.LightSteelBlue;
			EntryPriceBackColor = Color.BurlyWood;

			LastPriceBackColor = Color.Yellow;
			LimitOrderBackColor = Color.Cyan;
			PriceColumnBackColor = Color.White;
			ProfitTargetBackColor = Color.Lime;
			SellColumnBackColor = Color.Gainsboro;
			StopLimitOrderBackColor = Color.Violet;
			StopLossBackColor = Color.Red;
			StopMarketOrderBackColor = Color.Pink;
		}
		/// <summary>
		/// Reverses a position in the direction opposite of the associated strategies entry order direction or, in the absence of a strategy, flat the position and place an opposite market order for the prior position quantity.
		/// </summary>
		public void Reverse()
		{
			// A pending reverse order blocks repeats until account_OrderStatus releases it on
			// termination.
			if (Account == null || Instrument == null || reverseOrder != null)
				return;

			// The new direction is opposite the account position, else opposite the strategy's
			// position; with neither there is nothing to reverse.
			OrderAction oa = OrderAction.Buy;

			if (position != null)
				oa = position.MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy;

			else if (Strategy != null)
				oa = Strategy.Position.MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy;

			else
				return;

			LogEventArgs.ProcessEventArgs(new LogEventArgs("Reversing...", LogLevel.Information, LogCategory.Position));

			if (Strategy != null)
			{
				// A fresh AtmStrategy of the same type is rebuilt from the current strategy's
				// stored settings in UserData, then given new UserData serialized from itself.
				AtmStrategy s = (AtmStrategy) new Deserializer(Strategy.UserData, new string[] { "_Original" }, typeof(AtmStrategy).Assembly.GetType(Strategy.GetType().FullName)).Deserialize();
				s.UserData = new XmlDocument();
				s.UserData.AppendChild(s.UserData.CreateElement(VeltaLia.Cbi.Globals.ProductName));

				new Serializer(s.UserData, new string[] { "_Original" }, s).Serialize();

				s.UseStopMarket = Strategy.UseStopMarket;
				s.TimeInForce = strategy.TimeInForce;
				s.InitialEntryPrice = 0;

				// The entry quantity is the sum of bracket quantities. Example: brackets of 1 and
				// 2 give a market entry of 3.
				int q = 0;
				foreach (Bracket b in s.Brackets)
					q += b.Quantity;

				// The current position or strategy is closed before the opposite entry is created.
				if (AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
					ClosePosition();

				else
					Strategy.CloseStrategy();

				// The market entry is named Entry like SubmitOrder's strategy entries and added to
				// the new strategy, which becomes the selected Strategy and is started.
				Order o = Account.CreateOrder(Instrument, oa, VeltaLia.Cbi.OrderType.Market, s.TimeInForce, q, 0, 0, string.Empty, "Entry", OrderEntry.Manual);
				o.LegacyName = o.Name;
				s.Orders.Add(o);
	
				reverseOrder = o;

				Strategy = s;
				s.Running = true;
			}

			else
			{
				// No strategy: the account position is closed and a market order for the same
				// quantity is submitted in the opposite direction.
				int q = position.Quantity;

				ClosePosition();

				reverseOrder  = Account.CreateOrder(
					Instrument, oa, VeltaLia.Cbi.OrderType.Market, EntryParameters.TimeInForce, 
					q, 0, 0, string.Empty, string.Empty, OrderEntry.Manual);

				reverseOrder.Submit();
			}

			new Sound(SoundType.Reversing).Play();
		}

		internal void Save(XmlDocument document, XmlElement element)
		{
			try
			{	

			// Each missing child element is created first so the InnerText writes below always
			// find an element; any failure is swallowed by the catch.
			if (element["AskPriceForeColor"] == null)
				element.AppendChild(document.CreateElement("AskPriceForeColor"));
			if (element["Advanced"] == null)
				element.AppendChild(document.CreateElement("Advanced"));
			if (element["AtmStrategySelectionMode"] == null)
				element.AppendChild(document.CreateElement("AtmStrategySelectionMode"));
			if (element["AutoCenter"] == null)
				element.AppendChild(document.CreateElement("AutoCenter"));
			if (element["BidPriceForeColor"] == null)
				element.AppendChild(document.CreateElement("BidPriceForeColor"));
			if (element["BuyColumnBackColor"] == null)
				element.AppendChild(document.CreateElement("BuyColumnBackColor"));
			if (element["CaptionDisplay"] == null)
				element.AppendChild(document.CreateElement("CaptionDisplay"));
			if (element["DailyHighColor"] == null)
				element.AppendChild(document.CreateElement("DailyHighColor"));
			if (element["DailyLowColor"] == null)
				element.AppendChild(document.CreateElement("DailyLowColor"));
			if (element["DisplayLastWithPrice"] == null)
				element.AppendChild(document.CreateElement("DisplayLastWithPrice"));
			if (element["DisplaySelectedStrategyOnly"] == null)
				element.AppendChild(document.CreateElement("DisplaySelectedStrategyOnly"));
			if (element["EntryPriceBackColor"] == null)
				element.AppendChild(document.CreateElement("EntryPriceBackColor"));
			if (element["Font"] == null)
				element.AppendChild(document.CreateElement("Font"));
			if (element["ForeColor"] == null)
				element.AppendChild(document.CreateElement("ForeColor"));
			if (element["HighLightColor"] == null)
				element.AppendChild(document.CreateElement("HighLightColor"));
			if (element["Instrument"] == null)
				element.AppendChild(document.CreateElement("Instrument"));
			if (element["Juice"] == null)
				element.AppendChild(document.CreateElement("Juice"));
			if (element["LastPriceBackColor"] == null)
				element.AppendChild(document.CreateElement("LastPriceBackColor"));
			if (element["LimitOrderBackColor"] == null)
				element.AppendChild(document.CreateElement("LimitOrderBackColor"));
			if (element["ParameterType"] == null)
				element.AppendChild(document.CreateElement("ParameterType"));
			if (element["PerformanceUnit"] == null)
				element.AppendChild(document.CreateElement("PerformanceUnit"));
			if (element["PriceColumnBackColor"] == null)
				element.AppendChild(document.CreateElement("PriceColumnBackColor"));
			if (element["PriceLadderRows"] == null)
				element.AppendChild(document.CreateElement("PriceLadderRows"));
			if (element["ProfitTargetBackColor"] == null)
				element.AppendChild(document.CreateElement("ProfitTargetBackColor"));
			if (element["RelocateCenterButton"] == null)
				element.AppendChild(document.CreateElement("RelocateCenterButton"));
			if (element["ScaleQuantity"] == null)
				element.AppendChild(document.CreateElement("ScaleQuantity"));
			if (element["SellColumnBackColor"] == null)
				element.AppendChild(document.CreateElement("SellColumnBackColor"));
			if (element["SimulatedOrderVolumeTrigger"] == null)
				element.AppendChild(document.CreateElement("SimulatedOrderVolumeTrigger"));
			if (element["SimulationBackColor"] == null)
				element.AppendChild(document.CreateElement("SimulationBackColor"));
			if (element["SingleClick"] == null)
				element.AppendChild(document.CreateElement("SingleClick"));			
			if (element["ShowDepth"] == null)
				element.AppendChild(document.CreateElement("ShowDepth"));
			if (element["ShowDailyHighLow"] == null)
				element.AppendChild(document.CreateElement("ShowDailyHighLow"));
			if (element["ShowDepthTotal"] == null)
				element.AppendChild(document.CreateElement("ShowDepthTotal"));
			if (element["ShowQuickButtons"] == null)
				element.AppendChild(document.CreateElement("ShowQuickButtons"));
			if (element["ShowRealizedProfitLoss"] == null)
				element.AppendChild(document.CreateElement("ShowRealizedProfitLoss"));
			if (element["StopLimitOffset"] == null)
				element.AppendChild(document.CreateElement("StopLimitOffset"));
			if (element["StopLimitOrderBackColor"] == null)
				element.AppendChild(document.CreateElement("StopLimitOrderBackColor"));
			if (element["StopLossBackColor"] == null)
				element.AppendChild(document.CreateElement("StopLossBackColor"));
			if (element["StopMarketDefault"] == null)
				element.AppendChild(document.CreateElement("StopMarketDefault"));
			if (element["StopMarketOrderBackColor"] == null)
				element.AppendChild(document.CreateElement("StopMarketOrderBackColor"));
			if (element["Strategy"] == null)
				element.AppendChild(document.CreateElement("Strategy"));
			if (element["UseStopMarket"] == null)
				element.AppendChild(document.CreateElement("UseStopMarket"));	
				
				element["AskPriceForeColor"].InnerText = SerializableColor.ToString(AskPriceForeColor);
				element["Advanced"].InnerText = Advanced.ToString();
				element["AtmStrategySelectionMode"].InnerText = AtmStrategySelectionMode.ToString();
				element["AutoCenter"].InnerText = AutoCenter.ToString();
				element["BidPriceForeColor"].InnerText = SerializableColor.ToString(BidPriceForeColor);
				element["BuyColumnBackColor"].InnerText = SerializableColor.ToString(BuyColumnBackColor);
				element["CaptionDisplay"].InnerText = CaptionDisplay.ToString();
				element["DailyHighColor"].InnerText = SerializableColor.ToString(DailyHighColor);
				element["DailyLowColor"].InnerText = SerializableColor.ToString(DailyLowColor);
				element["DisplayLastWithPrice"].InnerText = DisplayLastWithPrice.ToString();
				element["EntryPriceBackColor"].InnerText = SerializableColor.ToString(EntryPriceBackColor);
				element["Font"].InnerText = SerializableFont.ToString(Font);
				element["ForeColor"].InnerText = SerializableColor.ToString(ForeColor);
				element["HighLightColor"].InnerText = SerializableColor.ToString(HighLightColor);
				element["Instrument"].InnerText = EntryParameters.Instrument == null ? "" : EntryParameters.Instrument.ToString();
				element["Juice"].InnerText = Dynamic.ToString();
				element["LastPriceBackColor"].InnerText = SerializableColor.ToString(LastPriceBackColor); 
				element["LimitOrderBackColor"].InnerText = SerializableColor.ToString(LimitOrderBackColor); 
				element["ParameterType"].InnerText = ParameterType.ToString();
				element["PerformanceUnit"].InnerText = PerformanceUnit.ToString();
				element["PriceColumnBackColor"].InnerText = SerializableColor.ToString(PriceColumnBackColor); 
				element["PriceLadderRows"].InnerText = PriceLadderRows.ToString();
				element["ProfitTargetBackColor"].InnerText = SerializableColor.ToString(ProfitTargetBackColor);
				element["RelocateCenterButton"].InnerText = RelocateCenterButton.ToString();
				element["ScaleQuantity"].InnerText = ScaleQuantity.ToString();
				element["SellColumnBackColor"].InnerText = SerializableColor.ToString(SellColumnBackColor); 
				element["SimulatedOrderVolumeTrigger"].InnerText = SimulatedOrderVolumeTrigger.ToString();
				element["SimulationBackColor"].InnerText = SerializableColor.ToString(SimulationBackColor); 
				element["SingleClick"].InnerText = SingleClick.ToString();
				element["ShowDailyHighLow"].InnerText = ShowDailyHighLow.ToString();
				element["ShowDepth"].InnerText = ShowDepth.ToString();
				element["ShowDepthTotal"].InnerText = ShowDepthTotal.ToString();
				element["ShowQuickButtons"].InnerText = ShowQuickButtons.ToString();
				element["ShowRealizedProfitLoss"].InnerText = ShowRealizedProfitLoss.ToString();
				element["StopLimitOffset"].InnerText = StopLimitOffset; 
				element["StopLimitOrderBackColor"].InnerText = SerializableColor.ToString(StopLimitOrderBackColor); 
				element["StopLossBackColor"].InnerText = SerializableColor.ToString(StopLossBackColor); 
				element["StopMarketDefault"].InnerText = StopMarketDefault.ToString();
				element["StopMarketOrderBackColor"].InnerText = SerializableColor.ToString(StopMarketOrderBackColor); 

				string selectedStrategy = String.Empty;
				
				if (EntryParameters.cboExitStrategy.SelectedItem != null && EntryParameters.cboExitStrategy.SelectedItem is string)
					selectedStrategy = (string) EntryParameters.cboExitStrategy.SelectedItem;
				
				// A strategy name starting with '*' is saved as an empty string; '<None>' and
				// other names are kept.
				element["Strategy"].InnerText = selectedStrategy == "<None>" || (selectedStrategy.Length > 0 && selectedStrategy[0] != '*') ? selectedStrategy : string.Empty;

				element["UseStopMarket"].InnerText = UseStopMarket.ToString();

			}
			catch {}
		}

		/// <summary>
		/// Sets the value used for scaling into and out of a strategy.
		/// </summary>
		[Category("General"),
		Description("Sets the value used for scaling into and out of a strategy."),
		Gui.Design.DisplayName("Scale quantity")]
		public int ScaleQuantity
		{
			set { scaleQuantity = value; }
			get { return scaleQuantity; }
		}

		public OrderCollection SelectedOrders
		{
			set { selectedOrders = value; }
			get { return selectedOrders; }
		}
		
		/// <summary>
		/// Back color to paint the sell column.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint the sell column."),
		Gui.Design.DisplayName("Sell column color")]
		public Color SellColumnBackColor
		{
			get { return sellColumnBackColor; }
			set 
			{ 
				sellColumnBackColor = value;
				
				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.SellBackColor = value;

				lblSellAsk.BackColor = value;
				lblSellBid.BackColor = value;
				lblSellMarket.BackColor = value;
			}
		}

		/// <summary>
		/// Enables the market depth display.
		/// </summary>
		[Category("General"),
		Description("Enables the market depth display."),
		Gui.Design.DisplayName("Show market depth")]
		public bool ShowDepth
		{
			get 
			{ 
				// Depth applies only to stocks not fed by 'External Data Feed'; for any other
				// instrument the getter reports false whatever was stored, and with no instrument
				// it reports the stored value.
				if(Instrument != null && Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock && (marketData != null && marketData.Connection.Name != "External Data Feed" || marketData == null))
					return showDepth;
				
				return instrument == null && showDepth;	
			}
			set
			{
				showDepth = value;

				if (Instrument == null)
					return;

				// Turning depth on for a stock subscribes to the depth stream of the quote
				// stream's connection; turning it off unhooks it and rebuilds the display so old
				// volumes disappear.
				if (value && marketDepth == null && marketData != null && Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
				{
					marketDepth = marketData.Connection.MarketDepthStreams[Instrument];
					marketDepth.MarketDepthItem += new MarketDepthItemEventHandler(UpdateMarketDepth);
				}

				else if (!value)
				{
					if (marketDepth != null)
					{
						marketDepth.MarketDepthItem -= new MarketDepthItemEventHandler(UpdateMarketDepth);
						marketDepth = null;
					}

					ResetDisplay();
				}
			}
		}

		/// <summary>
		/// Shows markers for daily high and low prices.
		/// </summary>
		[Category("General"),
		Description("Shows markers for daily high and low prices."),
		Gui.Design.DisplayName("Show daily high/low markers")]
		public bool ShowDailyHighLow
		{
			get { return showDailyHighLow; }
			set 
			{ 
				showDailyHighLow = value; 

				// Turning on paints both markers at once when quotes exist; turning off, or
				// turning on without a quote stream, clears both markers.
				if (value && marketData != null)
				{
					if (marketData.DailyHigh != null)
						UpdateDailyHigh(marketData.DailyHigh.Price);

					if (marketData.DailyLow != null)
						UpdateDailyLow(marketData.DailyLow.Price);
				}

				else
				{
					if (currentDailyHighRow != null)
						currentDailyHighRow.DailyHigh = false;

					if (currentDailyLowRow != null)
						currentDailyLowRow.DailyLow = false;

					currentDailyHighRow = null;
					currentDailyLowRow = null;
				}
			}
		}

		/// <summary>
		/// Shows the cumulative depth volume.
		/// </summary>
		[Category("General"),
		Description("Shows the cumulative depth volume."),
		Gui.Design.DisplayName("Show cumulative depth")]
		public bool ShowDepthTotal
		{
			get { return showDepthTotal; }
			set 
			{ 
				showDepthTotal = value;
				
				// Turning on repaints one side only, the ask side when an ask quote exists and
				// otherwise the bid side, clearing it first; turning off writes zero at both total
				// rows.
				if (ShowDepth && Instrument != null && marketData != null)
				{
					if (value && marketData.Ask != null)
						UpdateDepthSide(MarketDataType.Ask, true);

					else if (value && marketData.Bid != null)
						UpdateDepthSide(MarketDataType.Bid, true);

					else if (!value)
					{
						UpdateDepthTotal(MarketDataType.Ask, true);
						UpdateDepthTotal(MarketDataType.Bid, true);
					}
				}
			}
		}

		/// <summary>
		/// Shows quick button rapid order entry at the bottom of the price ladder.
		/// </summary>
		[Category("General"),
		Description("Shows quick button rapid order entry at the bottom of the price ladder."),
		Gui.Design.DisplayName("Show quick buttons")]
		public bool ShowQuickButtons
		{
			get { return showQuickButtons; }
			set
			{
				showQuickButtons = value;
				priceLadderRows1.ShowQuickButtons = value;
			}
		}

		/// <summary>
		/// Displays the selected account's realized PnL when flat.
		/// </summary>
		[Category("General"),
		Description("Displays the selected account's realized PnL when flat."),
		Gui.Design.DisplayName("Show realized PnL when flat")]
		public bool ShowRealizedProfitLoss
		{
			get { return showRealizedProfitLoss; }
			set 
			{ 
				showRealizedProfitLoss = value;

				if (Account != null)
					CalculateProfitLoss();
			}
		}

		/// <summary>
		/// Volume trigger for simulated entry or exit (not stop loss) stop orders.
		/// </summary>
		[Category("General"),
		Description("Volume trigger for simulated entry or exit (not stop loss) stop orders."),
		Gui.Design.DisplayName("Simulated order volume trigger")]
		public int SimulatedOrderVolumeTrigger
		{
			get { return simulatedOrderVolumeTrigger; }
			set { simulatedOrderVolumeTrigger = value; }
		}

		/// <summary>
		/// Back color when the account is a simulation account.
		/// </summary>
		[Category("Color"),
		Description("Back color when the account is a simulation account."),
		Gui.Design.DisplayName("Simulation color")]
		public Color SimulationBackColor
		{
			get { return simulationBackColor; }
			set 
			{ 
				simulationBackColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.SimulationBackColor = value;

				// The control itself is recolored only for a simulation account and not while
				// held, so the hold color stays.
				if (!Hold && account != null && account.Mode == Mode.Simulation)
				{
					BackColor = value;
					lblBuyCancelMarket.BackColor = value;
					lblBuyQtyMarket.BackColor = value;
					lblSellCancelMarket.BackColor = value;
					lblSellQtyMarket.BackColor = value;
					priceLadderRows1.lblCancelBuys.BackColor = value;
					priceLadderRows1.lblCancelSells.BackColor = value;

					if (Parent is SuperDom)
						((SuperDom)Parent).SimulationBackColor = value;
				}
			}
		}

		/// <summary>
		/// Modify stop loss and profit target orders with a single mouse click.
		/// </summary>
		[Category("General"),
		Description("Modify stop loss and profit target orders with a single mouse click."),
		Gui.Design.DisplayName("Single click order modification")]
		public bool SingleClick
		{
			get { return singleClick; }
			set { singleClick = value; }
		}

		/// <summary>
		/// idx chooses which bracket's orders move: 0 from a left click on an empty price-column
		/// cell, 1 from a middle click on the price column, 2 from a middle click elsewhere. All
		/// moved orders take the clicked price.
		/// </summary>
		private void SingleClickModifyStopsTargets(int idx, double price)
		{
			bool isTarget = false;

			if (marketData == null)
				return;

			if (Strategy == null)
			{
				MessageBox.Show((IWin32Window) this, "You must select an '* Active ATM Strategy' that contains working stop loss and/or profit target orders first.");
				return;
			}

			// Targets or stops depend on the side of the market: for a long, a price at or above
			// the bid moves targets and one below moves stops; for a short, a price at or below
			// the ask moves targets. A flat strategy or a missing quote does nothing.
			if (strategy.Position.MarketPosition == MarketPosition.Long && marketData.Bid != null)
				isTarget = GetTicks(marketData.Bid.Price) > GetTicks(price) ? false : true;
			
			else if (strategy.Position.MarketPosition == MarketPosition.Short && marketData.Ask != null)
				isTarget = (GetTicks(marketData.Ask.Price) < GetTicks(price) ? false : true);
			
			else
				return;

			OrderCollection oc = null;

			// idx 0 finds the first live order among brackets 0 to 2, takes the whole collection
			// it belongs to, and adds live orders from later brackets with the same type, limit
			// and stop price.
			if (idx == 0)
			{			
				Order o = null;
				OrderCollection oc2 = null;

				for (; idx < 3; idx++)
				{
					oc = isTarget ? strategy.GetTargetOrders(idx) : strategy.GetStopOrders(idx);

					foreach (Order order in oc)
						if (!order.TerminatedState)
						{
							if (o == null)
							{
								o = order;
								oc2 = oc;
								break;
							}

							else if (o != null && o.OrderType == order.OrderType && o.LimitPrice == order.LimitPrice && o.StopPrice == order.StopPrice)
								oc2.Add(order);
						}
				}

				if (oc2 != null)
					oc = oc2;
			}

			else if (idx == 1)
			{							
				// idx 1 uses bracket 1 while bracket 0 still has a live order, otherwise bracket
				// 2.
				bool increasedEntries = false;
				oc = isTarget ? strategy.GetTargetOrders(0) : strategy.GetStopOrders(0);

				foreach (Order o in oc)
					if (!o.TerminatedState)
						increasedEntries = true;

				oc = isTarget ? this.strategy.GetTargetOrders(increasedEntries ? 1 : 2) : this.strategy.GetStopOrders(increasedEntries ? 1 : 2);
			}

			else
				oc = isTarget ? this.strategy.GetTargetOrders(idx): this.strategy.GetStopOrders(idx);

			foreach (Order order in oc)
			{
				if (!order.TerminatedState)
				{
					// Same repricing rule as moving a selection: stop-limits keep their
					// limit-to-stop distance on the order's side, stops get no limit, limits get
					// no stop. Example: buy stop-limit stop 101.00, limit 101.25, clicked at
					// 100.50 gives stop 100.50, limit 100.75.
					order.LimitPrice = order.OrderType == OrderType.StopLimit ? price + ((order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover) ? System.Math.Abs(order.LimitPrice - order.StopPrice) : -System.Math.Abs(order.LimitPrice - order.StopPrice)) : order.OrderType == OrderType.Stop ? 0 : price;
					order.StopPrice = order.OrderType == OrderType.Limit ? 0 : price;	
					order.Change();
				}
			
			}
		}

		/// <summary>
		/// Back color to paint stop limit orders.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint stop limit orders."),
		Gui.Design.DisplayName("Stop limit order color")]
		public Color StopLimitOrderBackColor
		{
			get { return stopLimitOrderBackColor; }
			set 
			{ 
				stopLimitOrderBackColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.StopLimitOrderBackColor = value;

			}
		}

		/// <summary>
		/// Back color to paint the stop loss.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint the stop loss."),
		Gui.Design.DisplayName("Stop loss color")]
		public Color StopLossBackColor
		{
			get { return stopLossBackColor; }
			set 
			{ 
				stopLossBackColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.StopLossBackColor = value;
			}
		}

		public AtmStrategy Strategy
		{
			get { return strategy; }
			set 
			{ 
				// In active-strategy mode, changing to a strategy with a different Id, or to none,
				// forgets the last submitted order.
				if (EntryParameters != null && EntryParameters.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
					if (value == null || strategy == null || value.Id != strategy.Id)
						lastSubmittedOrder	= null;

				strategy = value; 
				// The add and remove target labels work only with a strategy selected.
				priceLadderRows1.lblAddTarget.Enabled = !(value == null);
				priceLadderRows1.lblRemoveTarget.Enabled = !(value == null);
			}
		}
 

		private void Strategies_InsertComplete(object sender, CollectionEventArgs e)
		{
			// A SimulatedStop may be inserted before its order; in that case painting waits for
			// the order through Orders_InsertComplete.
			if (e.Value is SimulatedStop)
			{
				SimulatedStop s = (SimulatedStop)e.Value;
				if (s.Orders.Count == 0)
					s.Orders.InsertComplete += new CollectionEventHandler(Orders_InsertComplete);
				else
					UpdateOrder(s.Orders[0]);
			}
		}
		
		/// <summary>
		/// Sets the number of ticks the limit price is away from the stop price of a stop limit entry or
		/// exit order. Enter 'Off' to disable this feature.
		/// </summary>
		[Category("General"),
		Description("Sets the number of ticks the limit price is away from the stop price of a stop limit entry or exit order. Enter 'Off' to disable this feature."),
		Gui.Design.DisplayName("Stop limit offset")]
		public string StopLimitOffset
		{
			get { return stopLimitOffset; }
			set { stopLimitOffset = value; }
		}
		/// <summary>
		/// Places a stop market as default instead of stop limit.
		/// </summary>
		[Category("General"),
		Description("Places a stop market as default instead of stop limit."),
		Gui.Design.DisplayName("Middle mouse button is stop market")]
		public bool StopMarketDefault
		{
			get { return stopMarketDefault; }
			set 
			{ 
				stopMarketDefault = value;
				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.StopMarketDefault = value;
			}
		}

		/// <summary>
		/// Back color to paint stop market orders.
		/// </summary>
		[Category("Color"),
		Description("Back color to paint stop market orders."),
		Gui.Design.DisplayName("Stop market order color")]
		public Color StopMarketOrderBackColor
		{
			get { return stopMarketOrderBackColor; }
			set 
			{ 
				stopMarketOrderBackColor = value;

				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
					row.StopMarketOrderBackColor = value;
			}
		}

		/// <summary>
		/// Modify active limit or stop orders when double clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SubmitModification(object sender, PriceLadderRowEventArgs e)
		{
			// A positive RequiredQuantity comes from the quantity selector and means resize this
			// row's orders to that total; otherwise the click picks the orders up for moving.
			if (e.RequiredQuantity > 0)
			{		
				AtmStrategy atms = null;
				
				// If the first order belongs to an ATM strategy, the strategy resizes its own
				// entry or exit orders at this price.
				StrategyCollection strategies = Account.Strategies.FindByOrder(e.Orders[0]);
				
				if (strategies != null)
					foreach (StrategyBase strategy in strategies)
						if (strategy is AtmStrategy)
						{
							atms = (AtmStrategy) strategy;
							break;
						}
				
				if (atms != null)
				{						
					if (AtmStrategy.IsEntry(e.Orders[0]))
						atms.SetOutstandingEntryQuantity(e.Price, e.RequiredQuantity);

					else
						atms.SetOutstandingExitQuantity(e.Price, e.RequiredQuantity);
				}

				else
				{
					int currentQuantity = 0;

					foreach (VeltaLia.Cbi.Order o in e.Orders)
						currentQuantity += o.Quantity;

					// Plain limit orders: growth adds a separate order for the difference at this
					// price with the first order's time in force; shrinking works through the
					// orders below.
					if (e.OrderType == OrderType.Limit && !e.Orders[0].SubmitIfTouched)
					{
						if (e.RequiredQuantity > currentQuantity)
							Account.CreateOrder(Instrument, e.Action, e.OrderType, e.Orders[0].TimeInForce, e.RequiredQuantity - currentQuantity, 
								e.OrderType == OrderType.Stop ? 0 : e.Price, e.OrderType == OrderType.Limit ? 0 : e.Price, string.Empty, string.Empty, OrderEntry.Manual).Submit();

						else
						{
							// Excess is taken from the newest order first (latest Time): an order
							// whose unfilled quantity fits in the excess is cancelled and removed
							// from e.Orders, and the first larger one is decreased along with its
							// live OCO partners. Example: orders of 3 then 2 (newer), target 2:
							// excess 3, the 2 is cancelled, excess 1, the 3 becomes 2.
							using (OrderChangeCollection oc = new OrderChangeCollection())
							{
								currentQuantity -=  e.RequiredQuantity;
								while (currentQuantity != 0)
								{
									VeltaLia.Cbi.Order current = null;

									foreach (VeltaLia.Cbi.Order order in e.Orders)
										if (current == null) 
											current = order;

										else if (order.Time > current.Time)
											current = order;

									if (current.Quantity - current.Filled <= currentQuantity)
									{
										currentQuantity -= current.Quantity - current.Filled;
										oc.Add(new OrderChange(OrderChange.ChangeType.Cancel, 0, "", current, 0, 0));
										e.Orders.Remove(current);
									}

									else
									{
										oc.Add(new OrderChange(OrderChange.ChangeType.Decrease, 0, "", current, current.Quantity - currentQuantity, 0));

										foreach (VeltaLia.Cbi.Order ocoOrder in Account.Orders)
											if (ocoOrder.Oco.Length != 0)
												if (ocoOrder != current && ocoOrder.Oco == current.Oco && !ocoOrder.TerminatedState)
													oc.Add(new OrderChange(OrderChange.ChangeType.Decrease, 0, "", ocoOrder, ocoOrder.Quantity - currentQuantity, 0));
										
										currentQuantity = 0;
								
									}
								}
								// All cancels and decreases are sent together as one change batch.
								oc.Submit();
							}
						}
					}

					else
					{
						// Other orders: the signed difference is applied in list order. A positive
						// difference is added to the first order; a negative one cancels orders no
						// larger than what remains and shrinks the next. Example: orders of 2 and
						// 3, target 1: difference -4, the 2 is cancelled leaving -2, the 3 becomes
						// 1.
						currentQuantity = e.RequiredQuantity - currentQuantity;

						foreach (VeltaLia.Cbi.Order order in e.Orders)
						{
							if (currentQuantity == 0)
								break;

							if (currentQuantity > 0)
							{
								order.Quantity += currentQuantity;
								order.Change();
								currentQuantity = 0;
								break;
							}

							if (Math.Abs(currentQuantity) >= order.Quantity)
							{
								order.Cancel();
								currentQuantity += order.Quantity;
							}

							else
							{
								order.Quantity += currentQuantity;
								order.Change();
								// Subtracting the value from itself leaves zero, which ends the
								// loop on the next check.
								currentQuantity -= currentQuantity;
								
							}
						}
					}
				}
			}

			else if (!QuantitySelector.Visible)
			{
				// Starts a move: remembers the orders and their row's ticks, shows the order
				// cursor from the embedded resource, and highlights full rows for stops and
				// targets because those are moved from the price column.
				ordersToModify = e.Orders;
				selectedPriceTicks = Instrument.MasterInstrument.GetTicks(((PriceLadderRow) sender).Price);				
				Cursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.Order.cur"));

				if (AtmStrategy.IsStop(e.Orders[0]) || AtmStrategy.IsTarget(e.Orders[0]) || AtmStrategy.IsSimStop(e.Orders[0]))
					foreach (PriceLadderRow row in priceLadderRows1.displayRows)
						row.FullRowHighlight = true;
			}		
		}

		/// <summary>
		/// Submits new market orders above or below the current market within the range of ticks specified as a hot key in 
		/// the preferences tool.
		/// </summary>
		/// <param name="action"></param>
		/// <param name="limitOffset"></param>
		/// <param name="plus"></param>
		/// <param name="price"></param>
		/// <param name="priceOffset"></param>
		/// <param name="orderType"></param>
		public void SubmitOrder(OrderAction action, double limitOffset, bool plus, MarketDataType price, double priceOffset, OrderType orderType)
		{
			// Hot-key entry: market orders go straight through; other prices are measured from the
			// ask or bid chosen by price, moved priceOffset ticks up when plus is true and down
			// otherwise.
			if (Instrument == null || Account == null)
				return;

			if (orderType == VeltaLia.Cbi.OrderType.Market)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Order SuperDOM", LogLevel.Information, LogCategory.Order));
		
				SubmitOrder(action, 0, 0, VeltaLia.Cbi.OrderType.Market);
				return;
			}

			double marketPrice = 0;

			if (price == MarketDataType.Ask && marketData != null && marketData.Ask != null && marketData.Ask.Price > 0)
				marketPrice = marketData.Ask.Price;

			else if (price == MarketDataType.Bid && marketData != null && marketData.Bid != null && marketData.Bid.Price > 0)
				marketPrice = marketData.Bid.Price;

			// Example: buy limit, bid 100.00, priceOffset 2, plus false, tick 0.25 gives a limit
			// at 99.50. Stop-limits put the limit limitOffset ticks beyond the stop, above for
			// buys and below for sells. With no positive quote nothing is placed.
			if (marketPrice > 0)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Order SuperDOM", LogLevel.Information, LogCategory.Order));
				priceOffset = Instrument.MasterInstrument.TickSize * (priceOffset * (plus ? 1 : -1));

				if (orderType == VeltaLia.Cbi.OrderType.Limit)
					SubmitOrder(action, marketPrice + priceOffset, 0, VeltaLia.Cbi.OrderType.Limit);

				else if (orderType == VeltaLia.Cbi.OrderType.Stop)
					SubmitOrder(action, 0, marketPrice + priceOffset, VeltaLia.Cbi.OrderType.Stop);

				else
					SubmitOrder(action, marketPrice + priceOffset + Instrument.MasterInstrument.TickSize * (limitOffset * (action == OrderAction.Buy ? 1 : -1)), marketPrice + priceOffset, VeltaLia.Cbi.OrderType.StopLimit);
			}
		}

		private void SubmitOrder(OrderAction action, double limitPrice, double stopPrice, OrderType orderType)
		{
			ConfirmOrderSubmission cos;
			
			// With order confirmation on, the dialog must return Yes or nothing is placed.
			if (Order.ConfirmOrderPlacement)
			{
				cos = new ConfirmOrderSubmission();
				cos.SetOrderInfo(Instrument, EntryParameters.OrderQuantity, action, orderType, limitPrice, stopPrice);
				if (cos.ShowDialog() != DialogResult.Yes)
					return;
			}

			// Three routes: no exit strategy places plain orders; UseExitStrategy starts a new ATM
			// strategy for the entry; otherwise the order joins the selected running strategy.
			if (EntryParameters.cboExitStrategy.Text == "<None>")
			{
				if (EntryParameters.AccountGroup == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order without strategy", LogLevel.Information, LogCategory.Order));

					// The price a type does not use is passed as 0. Orders flagged SubmitIfTouched
					// are not submitted here.
					Order order = CreateOrderAndStrategy(Account, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, orderType == VeltaLia.Cbi.OrderType.Stop ? 0 : limitPrice, orderType == VeltaLia.Cbi.OrderType.Limit ? 0 : stopPrice, EntryParameters.OcoId, string.Empty);
		
					if (!order.SubmitIfTouched)
						order.Submit();
				}

				else
				{	
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders without strategies to '" + EntryParameters.AccountGroup.Name + "' account group", LogLevel.Information, LogCategory.Order));

					// For an account group, each member is mapped to its live account; members
					// without one are logged and skipped.
					foreach (Account a in EntryParameters.AccountGroup.Accounts)
					{
						Account liveAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(a);

						if (liveAccount == null)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + a.Name + " of account group " + EntryParameters.AccountGroup.Name + " is not connected, can't place order.", LogLevel.Warning, LogCategory.Order));
							continue;
						}

						Order order = CreateOrderAndStrategy(liveAccount, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, orderType == VeltaLia.Cbi.OrderType.Stop ? 0 : limitPrice, orderType == VeltaLia.Cbi.OrderType.Limit ? 0 : stopPrice, EntryParameters.OcoId, string.Empty);
		
						if (!order.SubmitIfTouched)
							order.Submit();
					}
				}
			}

			else if (EntryParameters.UseExitStrategy)
			{
				if (EntryParameters.AccountGroup == null)
				{
					// EntryParameters.Strategy supplies the strategy to run; when it yields none
					// the order is dropped.
					Strategy = EntryParameters.Strategy;

					if (Strategy == null)
						return;

					LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order with strategy id-'" + strategy.Id + "' (" + ParameterType.ToString() + ")", LogLevel.Information, LogCategory.Order));
					
					strategy.UseStopMarket = UseStopMarket;

					// Shadow templates are cleared for simulation accounts, with a warning.
					if (strategy.ShadowTemplate.Length > 0 && Account.Mode == VeltaLia.Cbi.Mode.Simulation)
					{
						strategy.ShadowTemplate = string.Empty;
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't initiate a shadow strategy from a simulation account", LogLevel.Warning, LogCategory.Strategy));
					}
						
					// The entry is named Entry and added to the strategy before the strategy
					// starts running.
					Order entryOrder = CreateOrderAndStrategy(Account, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, limitPrice, stopPrice, EntryParameters.OcoId, "Entry");
					entryOrder.LegacyName = entryOrder.Name;
					strategy.Orders.Add(entryOrder);
					strategy.Running = true;
				}
				
				else
				{			
					Account liveQuoteAccount = null;

					LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders with strategies to '" + EntryParameters.AccountGroup.Name + "' account group (" + ParameterType.ToString() + ")", LogLevel.Information, LogCategory.Order));

					// One id is shared by every strategy started for this group entry and stored
					// under AccountGroupStrategyGroupId in each strategy's UserData unless one is
					// already there; the active-strategy route uses it to find sibling strategies.
					string id = System.Guid.NewGuid().ToString("N");

					foreach (Account a in EntryParameters.AccountGroup.Accounts)
					{
						AtmStrategy tempStrategy = EntryParameters.Strategy;
						tempStrategy.UseStopMarket = UseStopMarket;

						liveQuoteAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(a);

						if (liveQuoteAccount == null)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + a.Name + " of account group " + EntryParameters.AccountGroup.Name + " is not connected, can't place order.", LogLevel.Warning, LogCategory.Order));
							continue;
						}
						
						// The strategy created for this control's own account becomes the selected
						// Strategy.
						if (liveQuoteAccount.Equals(Account))
							Strategy = tempStrategy;

						if (tempStrategy.ShadowTemplate.Length > 0 && Account.Mode == VeltaLia.Cbi.Mode.Simulation)
						{
							tempStrategy.ShadowTemplate = string.Empty;
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't initiate a shadow strategy from a simulation account", LogLevel.Warning, LogCategory.Strategy));
						}

						if (tempStrategy.UserData[VeltaLia.Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"] == null)
						{
							tempStrategy.UserData[VeltaLia.Cbi.Globals.ProductName].AppendChild(tempStrategy.UserData.CreateElement("AccountGroupStrategyGroupId"));
							tempStrategy.UserData[VeltaLia.Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"].InnerText = id;
						}
						
						Order entryOrder = CreateOrderAndStrategy(liveQuoteAccount, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, limitPrice, stopPrice, EntryParameters.OcoId, "Entry");

						entryOrder.LegacyName = entryOrder.Name;
						
						tempStrategy.Orders.Add(entryOrder);

						tempStrategy.Running = true;
					}
				}
			}

			else if (strategy != null)
			{
				// A flat strategy with entry orders pending refuses orders on the opposite side of
				// its first entry order, with an alert.
				if(strategy.Position.MarketPosition == MarketPosition.Flat && (strategy.EntryOrders.Count > 0))
				{
					OrderAction oa = strategy.EntryOrders[0].OrderAction;
					if(((oa == OrderAction.Buy || oa == OrderAction.BuyToCover) && (action == OrderAction.Sell || action == OrderAction.SellShort)) ||
						((oa == OrderAction.Sell || oa == OrderAction.SellShort) && (action == OrderAction.Buy || action == OrderAction.BuyToCover)))
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("You can't submit an exit order to a strategy until any of its entry orders has been filled.", LogLevel.Alert, LogCategory.Strategy));
						return;
					}
				}

				if (EntryParameters.AccountGroup == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order to an active strategy id-'" + strategy.Id + "'", LogLevel.Information, LogCategory.Order));

					strategy.Orders.Add(CreateOrderAndStrategy(Account, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, limitPrice, stopPrice, EntryParameters.OcoId, string.Empty));
				}

				else
				{			
					Account liveQuoteAccount = null;

					LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders to active strategies to '" + EntryParameters.AccountGroup.Name + "' account group", LogLevel.Information, LogCategory.Order));
				
					// Without a group id only the selected strategy gets the order; with one,
					// every running ATM strategy carrying the same id on each live member account
					// gets its own copy.
					if (strategy.UserData[VeltaLia.Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"] == null)
					{
						strategy.Orders.Add(CreateOrderAndStrategy(strategy.Account, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, limitPrice, stopPrice, EntryParameters.OcoId, string.Empty));
					}
					
					else
						foreach (Account a in EntryParameters.AccountGroup.Accounts)
						{
							liveQuoteAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(a);

							if (liveQuoteAccount == null)
							{		
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + a.Name + " of account group " + EntryParameters.AccountGroup.Name + " is not connected, can't place order.", LogLevel.Warning, LogCategory.Order));
								continue;
							}

							// The loop walks a clone of the account's strategy list rather than
							// the live list.
							StrategyCollection sc = (StrategyCollection) liveQuoteAccount.Strategies.Clone();

							foreach(StrategyBase s in sc)
								if (s is AtmStrategy && s.Running && s.UserData[VeltaLia.Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"] != null && s.UserData[VeltaLia.Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"].InnerText == strategy.UserData[VeltaLia.Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"].InnerText)
								{						
									Order subOrder = CreateOrderAndStrategy(liveQuoteAccount, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, limitPrice, stopPrice, EntryParameters.OcoId, string.Empty);
									s.Orders.Add(subOrder);
								}
						}
				}
			}
		}

		private void UpdateAsk(double price, long volume)
		{
			// While held only the ask label text changes; rows keep their markers.
			if (Hold)
			{
				if (instrument != null)
					priceLadderRows1.lbl4R1.Text = instrument.MasterInstrument.FormatPrice(price);

				return;
			}

			int priceTicks = instrument.MasterInstrument.GetTicks(price);

			// In range, the same tick refreshes only the volume, otherwise the marker moves; out
			// of range it is removed. Example: upperPrice 102.75, tick 0.25, ask 100.25 marks row
			// 10.
			if (priceTicks <= upperPriceTicks && priceTicks >= lowerPriceTicks)
			{
				if (currentAskRow != null)
				{
					if (priceTicks == instrument.MasterInstrument.GetTicks(currentAskRow.Price))
					{
						currentAskRow.AskVolume = volume;
						return;
					}

					else
						currentAskRow.Ask = false;
				}
								
				currentAskRow = priceLadderRows1.displayRows[Convert.ToInt32((upperPrice - price)/instrument.MasterInstrument.TickSize)];
				currentAskRow.Ask = true;
				currentAskRow.AskVolume = volume;
				return;
			}


			if (currentAskRow != null)
			{
				currentAskRow.Ask = false;
				currentAskRow = null;
			}
		}

		private void UpdateAverageEntry(Position position)
		{
			if (Instrument == null)
				return;

			// No position means price 0 and quantity 0, which removes the mark.
			double avgEntryPrice = position == null ? 0 : position.AvgPrice;
			int posQuantity = position == null ? 0 : position.Quantity;

			int avgPriceTicks = GetTicks(Instrument.MasterInstrument.Round2TickSize(avgEntryPrice));

			// An existing mark stays when the position is open and the rounded average still maps
			// to the same tick; otherwise it is cleared before any new one is placed.
			if (averageEntryRow != null)
			{
				if (posQuantity != 0)
					if (GetTicks(averageEntryRow.Price) == avgPriceTicks)
						return;

				averageEntryRow.EntryPrice = false;
				averageEntryRow = null;
			}

			// A new mark needs a positive quantity and a rounded average inside the displayed
			// range.
			if (posQuantity > 0 && avgPriceTicks <= upperPriceTicks && avgPriceTicks >= lowerPriceTicks)
			{
				averageEntryRow = priceLadderRows1.displayRows[Convert.ToInt32((upperPrice - Instrument.MasterInstrument.Round2TickSize(avgEntryPrice))/Instrument.MasterInstrument.TickSize)];
    			averageEntryRow.EntryPrice = true;
			}
		}

		private void UpdateBid(double price, long volume)
		{	
			if (Hold)
			{
				if (instrument != null)
					priceLadderRows1.lbl2R1.Text = instrument.MasterInstrument.FormatPrice(price);

				return;
			}

			int priceTicks = instrument.MasterInstrument.GetTicks(price);
            			
			if (priceTicks <= upperPriceTicks && priceTicks >= lowerPriceTicks)
			{						
				// In dynamic mode for stocks, a bid at or above the marked ask row is not drawn
				// and any bid marker is removed, so the two markers never share or cross rows.
				if (Dynamic && instrument.MasterInstrument.InstrumentType == InstrumentType.Stock && currentAskRow != null && price >= currentAskRow.Price)
				{					
					if (currentBidRow != null)
					{
						currentBidRow.Bid = false;
						currentBidRow = null;
					}

					return;
				}

				if (currentBidRow != null)
				{
					if (priceTicks == instrument.MasterInstrument.GetTicks(currentBidRow.Price))
					{
						currentBidRow.BidVolume = volume;
						return;
					}

					else
						currentBidRow.Bid = false;
				}
			
				currentBidRow = priceLadderRows1.displayRows[Convert.ToInt32((upperPrice - price)/instrument.MasterInstrument.TickSize)];
				currentBidRow.Bid = true;
				currentBidRow.BidVolume = volume;
				return;
			}

			if (currentBidRow != null)
			{
				currentBidRow.Bid = false;
				currentBidRow = null;
			}
		}

		private void UpdateDailyHigh(double price)
		{
			// Marks the daily high's row, clearing the previous row when the tick changed; a high
			// off the ladder removes the marker.
			int priceTicks = instrument.MasterInstrument.GetTicks(price);

			if (priceTicks <= upperPriceTicks && priceTicks >= lowerPriceTicks)
			{
				if (currentDailyHighRow != null)
					if (priceTicks != instrument.MasterInstrument.GetTicks(currentDailyHighRow.Price))
						currentDailyHighRow.DailyHigh = false;

				currentDailyHighRow = priceLadderRows1.displayRows[Convert.ToInt32((upperPrice - price)/instrument.MasterInstrument.TickSize)];
				currentDailyHighRow.DailyHigh = true;
			}

			else if (currentDailyHighRow != null)
			{
				currentDailyHighRow.DailyHigh = false;
				currentDailyHighRow = null;
			}
		}

		private void UpdateDailyLow(double price)
		{
			// Same rules as UpdateDailyHigh, for the daily low.
			int priceTicks = instrument.MasterInstrument.GetTicks(price);

			if (priceTicks <= upperPriceTicks && priceTicks >= lowerPriceTicks)
			{
				if (currentDailyLowRow != null)
					if (priceTicks != instrument.MasterInstrument.GetTicks(currentDailyLowRow.Price))
						currentDailyLowRow.DailyLow = false;

				currentDailyLowRow = priceLadderRows1.displayRows[Convert.ToInt32((upperPrice - price)/instrument.MasterInstrument.TickSize)];
				currentDailyLowRow.DailyLow = true;
			}

			else if (currentDailyLowRow != null)
			{
				currentDailyLowRow.DailyLow = false;
				currentDailyLowRow = null;
			}
		}

		// for initializing every time new market data is received or when left or middle mouse click happens
		private void UpdateDepthSide(MarketDataType marketDataType, bool clearDisplayFirst)
		{
			if(marketDepth == null)
				return;

			// clearDisplayFirst wipes that side's volume on every row before repainting.
			if (clearDisplayFirst)
				foreach (PriceLadderRow row in priceLadderRows1.displayRows)
				{
					if (marketDataType == MarketDataType.Ask)
						row.AskVolume = 0;
					else
						row.BidVolume = 0;
				}
						
			if (marketDataType == MarketDataType.Ask && marketDepth.Ask != null)
				lock (marketDepth.Ask)
				{
					if (marketDepth.Ask.Count > 0)
					{
						// Up to five ask levels are painted, keeping only prices below best ask
						// plus 5 ticks.
						double maxPrice = marketDepth.Ask[0].Price + 5 * Instrument.MasterInstrument.TickSize;
						int count = Math.Min(5, marketDepth.Ask.Count);
						for (int i = 0; i < count; i++)
						{
							double price = marketDepth.Ask[i].Price;
							if (price < maxPrice)
								UpdateDepth(price, marketDepth.Ask[i].Volume, MarketDataType.Ask);
						}

						if (ShowDepthTotal)
							UpdateDepthTotal(MarketDataType.Ask, false);
					}

				}
			
			else if (marketDataType == MarketDataType.Bid  && marketDepth.Bid != null)
				lock (marketDepth.Bid)
				{
					// The bid side needs at least two levels; levels 1 to 4 are painted first,
					// skipping any at or above the marked ask row and keeping only those above
					// best bid minus 5 ticks.
					if (marketDepth.Bid.Count > 1)
					{
						double minPrice = marketDepth.Bid[0].Price - 5 * Instrument.MasterInstrument.TickSize;
						int count = Math.Min(5, marketDepth.Bid.Count);
						for(int i = 1; i < count; i++)
						{								
							double price = marketDepth.Bid[i].Price;
							if(currentAskRow != null && price >= currentAskRow.Price)
								continue;
							if (price > minPrice)
								UpdateDepth(price, marketDepth.Bid[i].Volume, MarketDataType.Bid);
						}
						// Need to paint best bid afterwards if there's overlap
						if (currentAskRow == null || marketDepth.Bid[0].Price < currentAskRow.Price)
							UpdateDepth(marketDepth.Bid[0].Price, marketDepth.Bid[0].Volume, MarketDataType.Bid);
						
						if (ShowDepthTotal)
							UpdateDepthTotal(MarketDataType.Bid, false);
					}
				}
		}

		private void UpdateDepth(double price, long volume, MarketDataType marketDataTypeId)
		{						
			// A price off the ladder maps to an index outside the rows and is ignored; with
			// ShowDepthTotal each write also refreshes that side's total.
			int bufferIndex = Convert.ToInt32((upperPrice - price)/Instrument.MasterInstrument.TickSize);

			if (bufferIndex >= 0 && bufferIndex <= priceLadderRows1.displayRows.Length-1)
			{
				if (marketDataTypeId == MarketDataType.Ask) 
					priceLadderRows1.displayRows[bufferIndex].AskVolume = volume; 
					
				else
					priceLadderRows1.displayRows[bufferIndex].BidVolume = volume;
			
				if (ShowDepthTotal)
					UpdateDepthTotal(marketDataTypeId, false);
			}
		}

		private void UpdateDepthTotal(MarketDataType marketDataTypeId, bool clear)
		{
			if (marketDepth == null)
				return;

			int bufferIndex;
			if (marketDataTypeId == MarketDataType.Ask)
			{
				if (marketDepth.Ask != null)
					if (marketDepth.Ask.Count > 0)
					{
						// The total of the first five levels is drawn five rows from the inside
						// quote: above the best ask for asks, below the best bid for bids.
						// Example: upperPrice 102.75, tick 0.25, best ask 100.25: 10 - 5 = row 5,
						// price 101.50. clear writes 0 instead.
						bufferIndex = System.Convert.ToInt32((upperPrice - marketDepth.Ask[0].Price)/Instrument.MasterInstrument.TickSize - 5);
						if (bufferIndex >= 0 && bufferIndex <= priceLadderRows1.displayRows.Length -1)
							priceLadderRows1.displayRows[bufferIndex].AskVolume = clear ? 0 : marketDepth.Ask.TotalVolume(5);
					}
			}
			
			else if (marketDataTypeId  == MarketDataType.Bid)
				if (marketDepth.Bid != null)
					if (marketDepth.Bid.Count > 0)
					{
						bufferIndex = Convert.ToInt32((upperPrice - marketDepth.Bid[0].Price)/Instrument.MasterInstrument.TickSize + 5);
						if (bufferIndex >= 0 && bufferIndex <= priceLadderRows1.displayRows.Length -1)
							priceLadderRows1.displayRows[bufferIndex].BidVolume = clear ? 0 : marketDepth.Bid.TotalVolume(5);
					}
			
		}

		private void UpdateLast(double price, long volume)
		{
			// Currencies get no last-trade marker.
			if (instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
				return;

			int priceTicks = instrument.MasterInstrument.GetTicks(price);
			
			// When the trade stays on the marked row only its volume changes; otherwise the old
			// marker is cleared before the new row is chosen.
			if (currentLastRow != null)
			{
				if (instrument.MasterInstrument.GetTicks(currentLastRow.Price) == priceTicks && currentLastRow.BidVolume != volume)
				{
					currentLastRow.LastVolume = volume;
					return;					
				}
				else
					currentLastRow.Last = false;
			}

			if (priceTicks <= upperPriceTicks && priceTicks >= lowerPriceTicks)
			{
				PriceLadderRow last = priceLadderRows1.displayRows[Convert.ToInt32((upperPrice - price)/instrument.MasterInstrument.TickSize)];
				last.Last = true;
				last.LastVolume = volume;
				currentLastRow = last;

			}

			else
			{
				// A trade off the ladder removes the marker; with AutoCenter, FocusPrice reloads
				// around the trade and the ResetDisplay that follows paints the marker again.
				currentLastRow = null;
				
				if (AutoCenter)
					FocusPrice();
			}			
		}

		private void UpdateMarketData(object sender, MarketDataEventArgs e)
		{
			// Every event flags updateRequired for RepaintMarketData; the immediate painting below
			// runs only with CPU-optimized mode off, the UI enabled and the control visible.
			updateRequired = true;

			if (Globals.OptimizedCpuPerformance || Globals.UIDisabled || !Visible)
				return;

			// The first ask, bid or last trade after a new instrument lays out the ladder around
			// that price and ends the event.
			if (!initialized && !Hold && (e.MarketDataType == MarketDataType.Ask || e.MarketDataType == MarketDataType.Bid || e.MarketDataType == MarketDataType.Last))
			{
				initialized = true;
				LoadPrices(e.Price);
				return;
			}

			switch (e.MarketDataType)
			{
				case MarketDataType.Ask:
					
					if (initialized)
					{
						bool askHandled = false;

						// For currencies from the listed providers, an ask equal to the bid is
						// shown on one row: the bid marker is removed once and askIsBid set; when
						// the ask differs again the ladder reloads around the ask plus scroll
						// offset.
						if (!Hold && instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
						{
							if (e.MarketData.Connection.Options.Provider == Provider.Hosted || 
								e.MarketData.Connection.Options.Provider == Provider.Provider4 ||
								e.MarketData.Connection.Options.Provider == Provider.Provider5 ||
								e.MarketData.Connection.Options.Provider == Provider.Provider11 ||	
								e.MarketData.Connection.Options.Provider == Provider.Provider14 || 
								e.MarketData.Connection.Options.Provider == Provider.Provider19)
							{		
								if (e.MarketData.Bid != null) 
								{                       
									askHandled = true;

									if (e.Price == e.MarketData.Bid.Price)
									{
										if (!askIsBid)
										{
											if (currentBidRow != null)
											{
												currentBidRow.Bid = false;
												currentBidRow.BidVolume = 0;
												currentBidRow = null;
											}
											UpdateAsk(e.Price, e.Volume);
										}

										askIsBid = true;
									}
									
									else if (askIsBid && e.Price != e.MarketData.Bid.Price)
									{
										askIsBid = false;
										LoadPrices(marketData.Ask.Price + Instrument.MasterInstrument.TickSize * dynamicScrollReference);
									}
	
									else
										UpdateAsk(e.Price, e.Volume);
								}	
							}
						}
						
						if (!askHandled)
							UpdateAsk(e.Price, e.Volume);

						// A changed ask reloads a dynamic ladder, or otherwise redraws the ask
						// depth side when depth is on.
						if (!Hold)
						{
							if (Dynamic && priorAskPrice != e.Price)
								LoadPrices(e.Price + Instrument.MasterInstrument.TickSize * dynamicScrollReference);

							else if (showDepth && priorAskPrice != e.Price)
								UpdateDepthSide(MarketDataType.Ask, true);
						}


						// Quote-based PnL is recomputed on every ask; last-based PnL waits for
						// trades.
						if (!Position.UseLastPrice4PL || Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
						{
							CalculateProfitLoss();
						}
						
						priorAskPrice = e.Price;
					}
												
					break;
				
				case MarketDataType.Bid:

					if (initialized)
					{
						bool bidHandled = false;

						// Mirror of the ask case: a bid equal to the ask removes the ask marker
						// once.
						if (!Hold && instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
						{	
							if (e.MarketData.Connection.Options.Provider == Provider.Hosted || 
								e.MarketData.Connection.Options.Provider == Provider.Provider4 ||
								e.MarketData.Connection.Options.Provider == Provider.Provider5 ||
								e.MarketData.Connection.Options.Provider == Provider.Provider11 ||	
								e.MarketData.Connection.Options.Provider == Provider.Provider14 || 
								e.MarketData.Connection.Options.Provider == Provider.Provider19)
							{				
								if (e.MarketData.Ask != null)
								{
									bidHandled = true;

									if (e.Price == e.MarketData.Ask.Price)
									{
										if (!askIsBid)
										{
											if (currentAskRow != null)
											{
												currentAskRow.Ask = false;
												currentAskRow.AskVolume = 0;
												currentAskRow = null;
											}
											UpdateBid(e.Price, e.Volume);
										}

										askIsBid = true;
									}

									else if (askIsBid && e.Price != e.MarketData.Ask.Price)
									{
										askIsBid = false;
										LoadPrices(marketData.Ask.Price + Instrument.MasterInstrument.TickSize * dynamicScrollReference);
									}

									else
										UpdateBid(e.Price, e.Volume);
								}
							}
						}

						if (!bidHandled)
							UpdateBid(e.Price, e.Volume);

						// A changed bid redraws the bid depth side; bids never trigger a dynamic
						// reload.
						if (!Hold && showDepth && priorBidPrice != e.Price)
							UpdateDepthSide(MarketDataType.Bid, true);

						if (!Position.UseLastPrice4PL || instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
							CalculateProfitLoss();
					
						priorBidPrice = e.Price;
					}
												
					break;

				case MarketDataType.Last:
					
					if (initialized)
					{	
						// Same hold display as in RepaintMarketData.
						if (Hold)
						{
							if (holdReferencePrice != 0)
							{
								if (e.Price > holdReferencePrice)
								{
									priceLadderRows1.lbl3R1.Text = Instrument.MasterInstrument.FormatPrice(e.Price - holdReferencePrice);
									priceLadderRows1.lbl3R1.ForeColor = Color.DarkGreen;
								}
								else if (e.Price < holdReferencePrice)
								{		
									priceLadderRows1.lbl3R1.Text = "(" + Instrument.MasterInstrument.FormatPrice(holdReferencePrice - e.Price) + ")";
									priceLadderRows1.lbl3R1.ForeColor = Color.Red;
								}
								else
								{
									priceLadderRows1.lbl3R1.Text = "0";
									priceLadderRows1.lbl3R1.ForeColor = Color.Black;
								}
							}
						}
						
						else
							UpdateLast(e.Price, e.Volume);

						// Last-based PnL is recomputed on every trade when there is a position or
						// strategy.
						if (Position.UseLastPrice4PL && instrument.MasterInstrument.InstrumentType != InstrumentType.Currency)
							if (Position != null || Strategy != null)
								CalculateProfitLoss();
					}

					break;
				
				case MarketDataType.DailyHigh:

					if (ShowDailyHighLow && !Hold)
						UpdateDailyHigh(e.Price);
					
					break;
				
				case MarketDataType.DailyLow:

					if (ShowDailyHighLow && !Hold)
						UpdateDailyLow(e.Price);
					
					break;
			}
		}

		private void UpdateMarketDepth(object sender, MarketDepthEventArgs e)
		{	
			// Changes at levels 1 to 4 flag a repaint; level 0 changes do not set the flag here.
			if (!updateRequired && e.Position > 0 && e.Position < 5)
				updateRequired = true;			

			// Immediate painting covers inserts and updates below the top level within five ticks
			// beyond the inside ask or bid; removals and the top level are not painted here.
			if (!Globals.OptimizedCpuPerformance && e.Position != 0 && ShowDepth && e.Operation != Operation.Remove && initialized && marketData != null && !Globals.UIDisabled && Visible && !Hold)
			{
				if (e.MarketDataType == MarketDataType.Ask && marketData.Ask != null && e.Price >= marketData.Ask.Price && e.Price < marketData.Ask.Price + 5 * Instrument.MasterInstrument.TickSize)
					UpdateDepth(e.Price, e.Volume, MarketDataType.Ask);
					
				else if (e.MarketDataType == MarketDataType.Bid && marketData.Bid != null && e.Price <= marketData.Bid.Price && e.Price > marketData.Bid.Price - 5 * Instrument.MasterInstrument.TickSize)
					UpdateDepth(e.Price, e.Volume, MarketDataType.Bid);
			}
		}

		private void UpdateMarketOrder(Order order)
		{
			if (!DisplayOrder(order))
				return;

			// Added if new and removed again if terminated, so marketOrders holds only live market
			// orders.
			if (!marketOrders.Contains(order))
				marketOrders.Add(order);

			if (order.TerminatedState)
				marketOrders.Remove(order);

			// Labels are cleared and their back colors reset to the hold, simulation or system
			// color before being rebuilt.
			lblBuyCancelMarket.Text = string.Empty;
			lblBuyQtyMarket.BackColor = Hold ? holdColor : (lblBuyCancelMarket.BackColor == SimulationBackColor ? SimulationBackColor : SystemColors.Control);
			lblBuyQtyMarket.Text = string.Empty;

			lblSellCancelMarket.Text = string.Empty;
			lblSellQtyMarket.BackColor = Hold ? holdColor : (lblSellCancelMarket.BackColor == SimulationBackColor ? SimulationBackColor : SystemColors.Control);
			lblSellQtyMarket.Text = string.Empty;

			OrderState buyState = OrderState.Unknown;
			OrderState sellState = OrderState.Unknown;

			if (marketOrders.Count > 0)
			{	
				int buyQuantity = 0;
				int sellQuantity = 0;

				// Per side, the quantity is the sum of unfilled amounts and the color follows the
				// state of the last order listed: orange pending submit or change, light blue
				// accepted or part filled, lime working, red pending cancel. Example: buys of 5
				// with 2 filled and of 3 unfilled show 6.
				foreach (Order o in marketOrders) 
				{
					if (o.OrderAction == OrderAction.Buy  || o.OrderAction == OrderAction.BuyToCover)
					{
						buyQuantity += o.Quantity - o.Filled;
						buyState = o.OrderState;
					}
						

					if (o.OrderAction == OrderAction.Sell  || o.OrderAction == OrderAction.SellShort)
					{
						sellQuantity += o.Quantity - o.Filled;
						sellState = o.OrderState;
					}
				}

				if (buyState != OrderState.Unknown)
				{
					lblBuyCancelMarket.Text = "X";

					if (buyState == OrderState.PendingChange || buyState == OrderState.PendingSubmit)
						lblBuyQtyMarket.BackColor = Color.Orange;

					else if (buyState == OrderState.Accepted || buyState == OrderState.PartFilled)
						lblBuyQtyMarket.BackColor = Color.LightBlue;

					else if (buyState == OrderState.Working)
						lblBuyQtyMarket.BackColor = Color.Lime;

					else if (buyState == OrderState.PendingCancel)
						lblBuyQtyMarket.BackColor = Color.Red;

					lblBuyQtyMarket.Text = buyQuantity.ToString();
				}

				if (sellState != OrderState.Unknown)
				{
					lblSellCancelMarket.Text = "X";
					
					if (sellState == OrderState.PendingChange || sellState == OrderState.PendingSubmit)
						lblSellQtyMarket.BackColor = Color.Orange;

					else if (sellState == OrderState.Accepted || sellState == OrderState.PartFilled)
						lblSellQtyMarket.BackColor = Color.LightBlue;

					else if (sellState == OrderState.Working)
						lblSellQtyMarket.BackColor = Color.Lime;

					else if (sellState == OrderState.PendingCancel)
						lblSellQtyMarket.BackColor = Color.Red;

					lblSellQtyMarket.Text = sellQuantity.ToString();
				}
			}
		}

		private void UpdateOrder(Order order)
		{

			if (Instrument == null || !DisplayOrder(order))
				return;

			PriceLadderRow row = null;

			// Submitted market orders never occupy a row: any row entry is removed and they are
			// shown in the market-order labels instead.
			if (order.OrderType == OrderType.Market && order.OrderState != OrderState.Initialized)
			{	
				if (order2PriceLadderRow.Contains(order))
				{
					row = (PriceLadderRow) order2PriceLadderRow[order];
					row.RemoveOrder(order);
					order2PriceLadderRow.Remove(order);
					row = null;
				}
				
				UpdateMarketOrder(order);
				return;
			}

			// Row price: a live limit order sits at its limit; stops, stop-limits and Initialized
			// orders held by a SimulatedStop sit at their stop price.
			double orderPrice = order.OrderType == OrderType.Limit && order.OrderState != OrderState.Initialized ? order.LimitPrice : order.StopPrice;

			int priceTicks = GetTicks(orderPrice);

			if (priceTicks <= upperPriceTicks && priceTicks >= lowerPriceTicks)
			{
				// A terminated order is dropped from the map but its row still receives
				// UpdateOrderDisplay below; a price change moves the order to its new row.
				if (order2PriceLadderRow.Contains(order))
				{
					row = (PriceLadderRow) order2PriceLadderRow[order];

					if (order.TerminatedState)
						order2PriceLadderRow.Remove(order);

					else if (priceTicks != GetTicks(row.Price))
					{						
						row.RemoveOrder(order);
						order2PriceLadderRow.Remove(order);
						row = priceLadderRows1.displayRows[Convert.ToInt32((upperPrice - orderPrice)/Instrument.MasterInstrument.TickSize)];
						order2PriceLadderRow.Add(order, row);
					}
				}

				else
				{
					if (order.TerminatedState)
						return;
					
					row = priceLadderRows1.displayRows[Convert.ToInt32((upperPrice - orderPrice)/instrument.MasterInstrument.TickSize)];
					order2PriceLadderRow.Add(order, row);
				}
			}

			else if (order2PriceLadderRow.Contains(order))
			{
				row = (PriceLadderRow) order2PriceLadderRow[order];
				row.RemoveOrder(order);
				order2PriceLadderRow.Remove(order);
				row = null;
			}

			if (row != null)
				row.UpdateOrderDisplay(order);
		}
		
		/// <summary>
		/// Updates the position relative values and PnL.
		/// </summary>
		public void UpdatePositionDisplay()
		{	
			// In active-strategy mode with an open strategy position, the label shows the strategy
			// quantity followed by the account position with L or S, or FLAT; colors follow the
			// strategy's side.
			if (AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && strategy != null && strategy.Position.Quantity != 0)
			{
				priceLadderRows1.lblPosition.BackColor = strategy.Position.MarketPosition == MarketPosition.Long ? Color.Lime : Color.Red;
				priceLadderRows1.lblPosition.ForeColor = strategy.Position.MarketPosition == MarketPosition.Long ? Color.Black : Color.White;
				string pos = position == null ? " - FLAT" : " - " + Globals.FormatQuantity(position.Quantity, false) + (position.MarketPosition == MarketPosition.Long ? "L" : "S");
				priceLadderRows1.lblPosition.Text = Globals.FormatQuantity(strategy.Position.Quantity, false) + pos;
 			}

			else
			{
				// Otherwise it shows the account position, lime for long and red for short, or
				// FLAT on AntiqueWhite.
				priceLadderRows1.lblPosition.BackColor = position == null ? Color.AntiqueWhite : (position.MarketPosition == MarketPosition.Long ? Color.Lime : Color.Red);
				priceLadderRows1.lblPosition.ForeColor = position == null ? Color.Black : (position.MarketPosition == MarketPosition.Long ? Color.Black : Color.White);
				priceLadderRows1.lblPosition.Text = position == null ? "FLAT" : Globals.FormatQuantity(position.Quantity, false);
			}
		}

		/// <summary>
		/// Strategies will submit stop market order for stop loss. Otherwise, a stop limit is used. This property is ignored for Ecbot/Eurex/FX where stop market is used.
		/// </summary>
		[Category("General"),
		Description("Strategies will submit stop market order for stop loss otherwise a stop limit is used. This property is ignored for Ecbot/Eurex/FX where stop market is used."),
		Gui.Design.DisplayName("Use stop market for stop loss orders")]
		public bool UseStopMarket
		{
			// Copied onto each ATM strategy that SubmitOrder starts.
			set { useStopMarket = value; }
			get { return useStopMarket; }
		}

	}
}
