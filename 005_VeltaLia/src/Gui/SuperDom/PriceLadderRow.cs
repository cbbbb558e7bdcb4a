/*
 * Drives one row of a price ladder made of seven WinForms labels (buy, buy cancel, buy quantity,
 * price, sell, sell cancel, sell quantity) borrowed from a PriceLadderRows.Row. Market data comes
 * in through the Bid, Ask and Last flags and the volume setters, which rewrite label text, fonts
 * and colors in place. The orders resting at this price are kept in orderCollection, and
 * RepaintDisplay turns them into type tags, quantity totals and state colors. Mouse handlers turn
 * clicks into PriceLadderRowEventArgs raised through OrderChange, RowEntered and RowLeave, or open
 * the externally supplied QuantitySelector, whose VisibleChanged handler finishes the action when
 * it closes. Nearly every state change sets resetRequired so that Reset only clears rows that were
 * touched.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;

using VeltaLia.Cbi;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.SuperDom
{
	/// <summary>
	/// Owns no controls of its own: it wraps labels owned by the row passed to the constructor,
	/// hooks their events there and unhooks them in Dispose. Instrument must be set before market
	/// data arrives, because the Ask, Bid and volume setters and PriceFormat dereference it without
	/// a null check.
	/// </summary>
	internal class PriceLadderRow
	{
		/// <summary>
		/// Shown in lblSell, not lblBuy: AskVolume writes the sell label and BidVolume writes the
		/// buy label.
		/// </summary>
		private long askVolume;
		private Color askPriceForeColor		= Color.DarkGreen;
		private Color backGroundColor		= SystemColors.Control;
		private long bidVolume;
		private Color bidPriceForeColor		= Color.Blue;
		private Color buyBackColor			= Color.Gainsboro;
		/// <summary>
		/// Pick lblPrice's back color only when neither an entry price nor a last trade claims it.
		/// </summary>
		private bool dailyHigh, dailyLow;
		private Color dailyHighColor		= Color.PaleGreen;
		private Color dailyLowColor			= Color.LightSteelBlue;
		/// <summary>
		/// When true, LastVolume prefixes the price text with "(n) "; when false, "(n)" goes into
		/// the buy or sell label and the volume setters leave that text alone.
		/// </summary>
		private bool displayLastWithPrice	= false;
		private bool entryPrice;
		private Color entryPriceBackColor	= Color.BurlyWood;
		/// <summary>
		/// Base font chosen for the row; fontRegular and fontBold are the two weights lblPrice
		/// switches between for bid and ask highlighting.
		/// </summary>
		private Font font					= new Font("Microsoft Sans Serif ", 9.0f, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
		private Font fontRegular			= new Font("Microsoft Sans Serif ", 9.0f, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
		private Font fontBold				= new Font("Microsoft Sans Serif ", 9.0f, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
		private Color foreColor				= Color.Black;
		private bool fullRowHighlight;
		private Color highLightColor		= Color.PaleGoldenrod;
		private Color holdColor				= Color.Yellow;
		private bool hold;
		private Instrument instrument;
		private long lastVolume;
		private Color lastPriceBackColor	= Color.Yellow;
		private Color limitOrderBackColor	= Color.Cyan;
		private Label lblBuy;
		private Label lblBuyCancel;
		private Label lblBuyQty;
		private Label lblPrice;
		private Label lblSell;
		private Label lblSellCancel;
		private Label lblSellQty;
		/// <summary>
		/// Orders resting at this price, filled by UpdateOrderDisplay and emptied by RemoveOrder,
		/// ClearOrders and Reset; every mouse handler filters it by side.
		/// </summary>
		private OrderCollection orderCollection = new OrderCollection();
		private PriceLadderRowEventHandler orderChange;
		private QuantitySelector quantitySelector;
		/// <summary>
		/// Formatted price without any last-volume prefix; setting Last to false restores lblPrice
		/// from it.
		/// </summary>
		private string priceString = "";
		/// <summary>
		/// Raw price as set; the Price getter rounds it to tick size once an instrument is known.
		/// </summary>
		private double price;
		private Color priceBackColor		= Color.White;
		private Color profitTargetBackColor = Color.Lime;
		private PriceLadderRows.Row row;
		private PriceLadderRowEventHandler rowEntered;
		private PriceLadderRowEventHandler rowLeave;
		private Color sellBackColor			= Color.Gainsboro;
		private bool simulation;
		private Color simulationBackColor	= Color.SlateGray;
		private Color stopLimitOrderBackColor	= Color.Violet;
		private Color stopLossBackColor			= Color.Red;
		private bool stopMarketDefault;
		private Color stopMarketOrderBackColor	= Color.Pink;
		/// <summary>
		/// Reset returns immediately while this is false, so rows unchanged since the last reset
		/// cost nothing.
		/// </summary>
		private bool resetRequired;

		#region PriceLadderRow
		/// <summary>
		/// Buy and sell share the enter/leave handlers, both cancel labels share one click handler
		/// and both quantity labels share lblQty_MouseDown; each handler tells the side apart by
		/// its sender. Dispose removes exactly this set, so the two lists must be kept in step.
		/// </summary>
		public PriceLadderRow(PriceLadderRows.Row row)
		{
			this.row = row;

			lblBuy			= row.BuyLabel;
			lblBuyCancel	= row.BuyCancelLabel;
			lblPrice		= row.PriceLabel;
			lblBuyQty		= row.BuyQuantityLabel;
			lblSell			= row.SellLabel;
			lblSellCancel	= row.SellCancelLabel;
			lblSellQty		= row.SellQuantityLabel;
				
			// The getters return the field defaults here, giving the row its plain starting
			// colors.
			lblBuy.BackColor	= this.BuyBackColor;
			lblPrice.BackColor	= this.PriceBackColor;
			lblSell.BackColor	= this.SellBackColor;

			lblBuy.		MouseEnter	+= new EventHandler(lblBuySell_MouseEnter);
			lblBuy.		MouseLeave	+= new EventHandler(lblBuySell_MouseLeave);
			lblBuyCancel.MouseEnter	+= new EventHandler(lblCancel_MouseEnter);
			lblBuyCancel.MouseLeave	+= new EventHandler(lblCancel_MouseLeave);
			lblPrice.	MouseEnter	+= new EventHandler(lblPrice_MouseEnter);
			lblPrice.	MouseLeave	+= new EventHandler(lblPrice_MouseLeave);
			lblSell.	MouseEnter	+= new EventHandler(lblBuySell_MouseEnter);
			lblSell.	MouseLeave	+= new EventHandler(lblBuySell_MouseLeave);
			lblSellCancel.MouseEnter+= new EventHandler(lblCancel_MouseEnter);
			lblSellCancel.MouseLeave+= new EventHandler(lblCancel_MouseLeave);

			lblBuyCancel.	Click	+= new EventHandler(lblCancel_Click);
			lblSellCancel.	Click	+= new EventHandler(lblCancel_Click);

			lblBuy.			MouseDown	+= new MouseEventHandler(lblBuy_MouseDown);
			lblBuyQty.		MouseDown	+= new MouseEventHandler(lblQty_MouseDown);
			lblPrice.		MouseDown	+= new MouseEventHandler(lblPrice_MouseDown);
			lblSell.		MouseDown	+= new MouseEventHandler(lblSell_MouseDown);
			lblSellQty.		MouseDown	+= new MouseEventHandler(lblQty_MouseDown);
		}
		#endregion

		#region Ask
		/// <summary>
		/// The getter keeps no flag of its own: it reads lblPrice.ForeColor, so it is true only
		/// while the price label shows askPriceForeColor. Setting false while the label shows the
		/// bid color leaves the label as a bid and only zeroes the ask volume; otherwise the price
		/// label goes back to the row color and regular weight.
		/// </summary>
		public bool Ask
		{
			get { return lblPrice.ForeColor == askPriceForeColor; }
			set 
			{ 			
				resetRequired = true;
			
				if (value == true) 
				{
					if (lblPrice.Font.Bold == false) lblPrice.Font = fontBold;
					lblPrice.ForeColor = AskPriceForeColor;
				}
				else
				{
					if (lblPrice.ForeColor == BidPriceForeColor)
						AskVolume = 0;
					else
					{
						// Tests the base font, not the label's, so with a bold base font the label
						// stays bold.
						if (font.Bold == false) lblPrice.Font = fontRegular;
						lblPrice.ForeColor = ForeColor;
						AskVolume = 0;
					}
				}

				// Currency rows show the full FormatPrice string while they are the inside ask and
				// fall back to the short pip form from PriceFormat when they stop being it.
				if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
				{	
					if (value) lblPrice.Text = priceString = Instrument.MasterInstrument.FormatPrice(price, Globals.CurrentCulture);
					else PriceFormat();
				}
			}
		}
		#endregion

		#region AskPriceForeColor
		/// <summary>
		/// Like the other color setters, this recolors only a label that currently shows the old
		/// color, so a live color change restyles just the rows in that state.
		/// </summary>
		public Color AskPriceForeColor
		{
			get { return askPriceForeColor; }
			set 
			{
				if (lblPrice.ForeColor == askPriceForeColor) lblPrice.ForeColor = value;
				askPriceForeColor = value; 
			}
		}
		#endregion

		#region AskVolume
		/// <summary>
		/// Stores the volume and edits lblSell's text in place. If the label holds "(n)" last-trade
		/// text and DisplayLastWithPrice is off, the text is kept and only the field changes. Text
		/// beginning with a digit is a plain volume and is replaced or cleared. Any other text is
		/// an order tag: its first three characters are kept and the volume appended, so "LMT" with
		/// 25 becomes "LMT 25" and with 0 goes back to "LMT". An empty label gets the bare number.
		/// </summary>
		public long AskVolume
		{
			get { return askVolume; }
			set
			{
				// Special check for currency
				if ((value == 0 && askVolume == 0) || (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)) return;
				
				// Only a non-zero value marks the row dirty, so zeroing a volume alone does not
				// make Reset run.
				if (value != 0) resetRequired = true;
				askVolume = value;

				if (lblSell.Text.Length > 0) 
				{
					if (displayLastWithPrice == false && lblSell.Text[0] == '(') return;
												
					// Removes the bold left on the label by RepaintDisplay by resetting it to the
					// base font.
					if (lblSell.Font.Bold) lblSell.Font = Font;
					
					if (Char.IsDigit(lblSell.Text[0]))	lblSell.Text = (value == 0 ? string.Empty : value.ToString());
					else lblSell.Text = (value == 0 ? lblSell.Text.Substring(0, 3) : lblSell.Text.Substring(0, 3) + " " + value);
				}
				else
				{
					if (value != 0) lblSell.Text = value.ToString();
				}
			}
		}
		#endregion

		#region Bid
		/// <summary>
		/// Mirror of Ask with the bid color: it reads and writes lblPrice.ForeColor, and clearing
		/// it while the label shows the ask color leaves that ask state in place.
		/// </summary>
		public bool Bid
		{
			get { return lblPrice.ForeColor == BidPriceForeColor; }
			set 
			{ 
				resetRequired = true;
				
				if (value == true) 
				{
					// Bold marks the inside bid; Reset or a false setter later puts the weight
					// back.
					if (lblPrice.Font.Bold == false) lblPrice.Font = fontBold;
					lblPrice.ForeColor = BidPriceForeColor;
				}
				else
				{
					if (lblPrice.ForeColor == AskPriceForeColor)
						BidVolume = 0;
					else
					{
						if (font.Bold == false) lblPrice.Font = fontRegular;
						lblPrice.ForeColor = ForeColor;
						BidVolume = 0;
					}
				}
				
				// Same currency handling as Ask: full price while the inside bid, short pip form
				// otherwise.
				if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
				{	
					if (value) lblPrice.Text = priceString = Instrument.MasterInstrument.FormatPrice(price, Globals.CurrentCulture);
					else PriceFormat();
				}
			}
		}
		#endregion
		
		#region BidPriceForeColor
		/// <summary>
		/// Swaps lblPrice's color only when it currently shows the bid color, so the Bid getter
		/// stays true across the change.
		/// </summary>
		public Color BidPriceForeColor
		{
			get { return bidPriceForeColor; }
			set 
			{
				if (lblPrice.ForeColor == bidPriceForeColor) lblPrice.ForeColor = value;
				bidPriceForeColor = value; 
			}
		}
		#endregion

		#region BidVolume
		/// <summary>
		/// Mirror of AskVolume that writes lblBuy; the same early return, last-trade guard and
		/// three-character tag rule apply.
		/// </summary>
		public long BidVolume
		{
			get { return bidVolume; }
			set
			{
				// Special check for currency
				if ((value == 0 && bidVolume == 0) || (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)) return;
				
				if (value != 0) resetRequired = true;
				bidVolume = value;
				
				if (lblBuy.Text.Length > 0) 
				{
					if (displayLastWithPrice == false && lblBuy.Text[0] == '(') return;
				
					// Unlike AskVolume, this resets to fontRegular rather than the base Font
					// property.
					if (lblBuy.Font.Bold) lblBuy.Font = fontRegular;
					
					if (Char.IsDigit(lblBuy.Text[0]))	lblBuy.Text = (value == 0 ? string.Empty : value.ToString());
					else lblBuy.Text = (value == 0 ? lblBuy.Text.Substring(0, 3) : lblBuy.Text.Substring(0, 3) + " " + value);
				}
				else
				{
					if (value != 0) lblBuy.Text = value.ToString();
				}
			}
		}
		#endregion
		
		#region BuyBackColor
		/// <summary>
		/// Compares through the property, which still returns the old color at this point, so only
		/// an unhighlighted buy label is recolored.
		/// </summary>
		public Color BuyBackColor
		{
			get { return buyBackColor; }
			set
			{
				if (lblBuy.BackColor == BuyBackColor) lblBuy.BackColor = value;
				buyBackColor = value;
			}
		}
		#endregion
		
		#region ClearOrders()
		/// <summary>
		/// Empties the collection without repainting; the labels keep showing the old orders until
		/// RepaintDisplay or Reset runs.
		/// </summary>
		public void ClearOrders()
		{
			orderCollection.Clear();
		}
		#endregion

		#region DailyHigh
		/// <summary>
		/// Setting true paints lblPrice only when no entry price and no last trade hold it.
		/// Clearing with an entry price set reapplies EntryPrice, which repaints the entry color;
		/// otherwise the price label returns to PriceBackColor.
		/// </summary>
		public bool DailyHigh
		{
			get { return dailyHigh; }
			set
			{
				resetRequired = true;
				dailyHigh = value;
				if (value == true && entryPrice == false && Last == false) lblPrice.BackColor	= dailyHighColor;
				else if (value == false && entryPrice == true) EntryPrice = true;
				else if (value == false) lblPrice.BackColor	= PriceBackColor;
			}
		}
		#endregion

		#region DailyHighColor
		/// <summary>
		/// Retints a price label that currently shows the daily-high color.
		/// </summary>
		public Color DailyHighColor
		{
			get { return dailyHighColor; }
			set
			{
				if (lblPrice.BackColor == dailyHighColor) lblPrice.BackColor	= value;
				dailyHighColor = value;
			}
		}
		#endregion

		#region DailyLow
		/// <summary>
		/// Same rules as DailyHigh with the daily-low color.
		/// </summary>
		public bool DailyLow
		{
			get { return dailyLow; }
			set
			{
				resetRequired = true;
				dailyLow = value;
				if (value == true && entryPrice == false && Last == false) lblPrice.BackColor	= dailyLowColor;
				else if (value == false && entryPrice == true) EntryPrice = true;
				else if (value == false) lblPrice.BackColor	= PriceBackColor;
			}
		}
		#endregion

		#region DailyLowColor
		/// <summary>
		/// Retints a price label that currently shows the daily-low color.
		/// </summary>
		public Color DailyLowColor
		{
			get { return dailyLowColor; }
			set
			{
				if (lblPrice.BackColor == dailyLowColor) lblPrice.BackColor	= value;
				dailyLowColor = value;
			}
		}
		#endregion
		
		#region DisplayLastWithPrice
		/// <summary>
		/// Only stored here; it takes effect the next time LastVolume or a volume setter writes
		/// text.
		/// </summary>
		public bool DisplayLastWithPrice
		{
			get { return displayLastWithPrice; }
			set {displayLastWithPrice = value; }	
		}
		#endregion

		#region Dispose()
		/// <summary>
		/// Each -= removes the handler hooked in the constructor because delegates compare equal by
		/// target and method. Afterwards orderCollection, quantitySelector, row and instrument are
		/// null, so the row must not be used again: Reset, RepaintDisplay and the setters would
		/// throw NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			lblBuy.		MouseEnter	-= new EventHandler(lblBuySell_MouseEnter);
			lblBuy.		MouseLeave	-= new EventHandler(lblBuySell_MouseLeave);
			lblBuyCancel.MouseEnter	-= new EventHandler(lblCancel_MouseEnter);
			lblBuyCancel.MouseLeave	-= new EventHandler(lblCancel_MouseLeave);
			lblPrice.	MouseEnter	-= new EventHandler(lblPrice_MouseEnter);
			lblPrice.	MouseLeave	-= new EventHandler(lblPrice_MouseLeave);
			lblSell.	MouseEnter	-= new EventHandler(lblBuySell_MouseEnter);
			lblSell.	MouseLeave	-= new EventHandler(lblBuySell_MouseLeave);
			lblSellCancel.MouseEnter-= new EventHandler(lblCancel_MouseEnter);
			lblSellCancel.MouseLeave-= new EventHandler(lblCancel_MouseLeave);

			lblBuyCancel.	Click	-= new EventHandler(lblCancel_Click);
			lblSellCancel.	Click	-= new EventHandler(lblCancel_Click);

			lblBuy.			MouseDown	-= new MouseEventHandler(lblBuy_MouseDown);
			lblBuyQty.		MouseDown	-= new MouseEventHandler(lblQty_MouseDown);
			lblPrice.		MouseDown	-= new MouseEventHandler(lblPrice_MouseDown);
			lblSell.		MouseDown	-= new MouseEventHandler(lblSell_MouseDown);
			lblSellQty.		MouseDown	-= new MouseEventHandler(lblQty_MouseDown);
			
			orderCollection.Clear();
			orderCollection = null;
			quantitySelector = null;
			row = null;
			instrument = null;
		}
		#endregion

		#region EntryPrice
		/// <summary>
		/// True paints the entry color at once, taking precedence over daily high and low; false
		/// runs a full RepaintDisplay, which picks the price color again in the order Last,
		/// EntryPrice, DailyHigh, DailyLow.
		/// </summary>
		public bool EntryPrice
		{
			get { return entryPrice; }
			set
			{
				resetRequired = true;
				entryPrice = value;
				if (value == true) lblPrice.BackColor = EntryPriceBackColor;
				else RepaintDisplay();
			}
		}
		#endregion

		#region EntryPriceBackColor
		/// <summary>
		/// Retints a price label that currently shows the entry color.
		/// </summary>
		public Color EntryPriceBackColor
		{
			get { return entryPriceBackColor; }
			set
			{
				if (lblPrice.BackColor == entryPriceBackColor)
					lblPrice.BackColor = value;
				entryPriceBackColor = value;
			}
		}
		#endregion

		#region Font
		/// <summary>
		/// fontRegular becomes the given font itself and fontBold a bold copy of it. All seven
		/// labels get the new font, so any bid or ask bold on lblPrice is lost until the next Ask,
		/// Bid or Reset.
		/// </summary>
		public Font Font
		{
			get { return font; }
			set 
			{ 
				font = value;
				
				fontRegular = value;
				fontBold = new Font(value, FontStyle.Bold);
						
				lblBuy.Font =			value;
				lblBuyCancel.Font =		value;
				lblBuyQty.Font =		value;
				lblPrice.Font =			value;
				lblSell.Font =			value;
				lblSellCancel.Font =	value;
				lblSellQty.Font =		value;
			}
		}
		#endregion

		#region ForeColor
		/// <summary>
		/// lblPrice's color is overwritten too, so after this call Ask and Bid read false unless
		/// the new color equals one of their colors. The cancel labels are not touched.
		/// </summary>
		public Color ForeColor
		{
			get { return foreColor; }
			set 
			{ 
				foreColor = value;
				lblBuy.ForeColor =			value;
				lblBuyQty.ForeColor =		value;
				lblPrice.ForeColor =		value;
				lblSell.ForeColor =			value;
				lblSellQty.ForeColor =		value;
				
				lblBuy.Refresh();
				lblBuyQty.Refresh();
				if (!Ask && !Bid) lblPrice.Refresh();
				lblSell.Refresh();
				lblSellQty.Refresh();
			}
		}
		#endregion

		#region FullRowHighlight
		/// <summary>
		/// When off, a price label still showing the highlight color is repainted so it is not left
		/// highlighted.
		/// </summary>
		public bool FullRowHighlight
		{
			get { return fullRowHighlight; }
			set 
			{ 
				fullRowHighlight = value;
				if (value == false && lblPrice.BackColor == HighLightColor) RepaintDisplay();
			}
		}
		#endregion

		#region GetBackColor
		/// <summary>
		/// Hold takes precedence over simulation, which takes precedence over the plain color; used
		/// for the quantity and cancel labels.
		/// </summary>
		private Color GetBackColor
		{
			get 
			{
				if (Hold)		return holdColor;
				else if (Simulation) return SimulationBackColor;
				else			return backGroundColor;
			}
		}
		#endregion

		#region HighLightColor
		/// <summary>
		/// Read on every hover; changing it does not recolor a label that is highlighted at that
		/// moment.
		/// </summary>
		public Color HighLightColor
		{
			get { return highLightColor; }
			set { highLightColor = value; }
		}
		#endregion

		#region Hold
		/// <summary>
		/// Turning hold on recolors a quantity label only while it shows the plain or simulation
		/// color, so order-state colors stay visible. Turning it off resets all four labels through
		/// GetBackColor, which also wipes order-state colors until the next RepaintDisplay.
		/// </summary>
		public bool Hold
		{
			get { return hold; }
			set 
			{ 
				hold = value;
				resetRequired = true;
				if (value)
				{
					if (lblBuyQty.BackColor	== SimulationBackColor || lblBuyQty.BackColor == backGroundColor)
						lblBuyQty.BackColor			= holdColor;
					if (lblSellQty.BackColor == SimulationBackColor || lblSellQty.BackColor == backGroundColor)
						lblSellQty.BackColor		= holdColor;
					lblBuyCancel.BackColor		= holdColor;
					lblSellCancel.BackColor		= holdColor;
				} 
				else 
				{
					lblBuyQty.BackColor			= GetBackColor;
					lblSellQty.BackColor		= GetBackColor;
					lblBuyCancel.BackColor		= GetBackColor;
					lblSellCancel.BackColor		= GetBackColor;
				}
			}
		}
		#endregion
		
		#region Instrument
		/// <summary>
		/// Must be set before market data or repaints reach this row; only the mouse handlers check
		/// it for null.
		/// </summary>
		public Instrument Instrument
		{
			get { return instrument; }
			set { instrument = value; }
		}
		#endregion
		
		#region Last
		/// <summary>
		/// The getter reads lastVolume, so Last = true without a non-zero LastVolume paints the
		/// color but still reads false. False zeroes the volume, restores the price text without
		/// its "(n) " prefix and repaints the row.
		/// </summary>
		public bool Last
		{
			get { return lastVolume != 0; }
			set
			{	
				resetRequired = true;
				if (value)
					lblPrice.BackColor = LastPriceBackColor;
				else
				{
					lastVolume = 0;
					lblPrice.Text = priceString;
					RepaintDisplay();
				}
			}
		}
		#endregion

		#region LastPriceBackColor
		/// <summary>
		/// Retints a price label that currently shows the last-trade color.
		/// </summary>
		public Color LastPriceBackColor
		{
			get { return lastPriceBackColor; }
			set
			{
				if (lblPrice.BackColor == lastPriceBackColor) lblPrice.BackColor = value;
				lastPriceBackColor = value;
			}
		}
		#endregion
		
		#region LastVolume
		/// <summary>
		/// Negative values are stored but change no text. When the volume is not shown with the
		/// price, the "(n)" goes opposite the side the trade hit: an ask row puts it in lblBuy and
		/// a bid row in lblSell, clearing any stale "(…)" on the other side. Otherwise the first of
		/// buy then sell that is empty or already holds "(…)" gets it. For example lblBuy "LMT" and
		/// lblSell empty puts "(5)" in lblSell; when both hold other text nothing is shown.
		/// </summary>
		public long LastVolume
		{
			get { return lastVolume; }
			set
			{
				resetRequired = true;
				lastVolume = value;
				if (lastVolume >= 0)
				{
					if (DisplayLastWithPrice == true)
						lblPrice.Text = "(" + lastVolume.ToString() + ") " + priceString;
					else
					{
						string volume = "(" + lastVolume.ToString() + ")";
						
						if (Ask) // Trade executed @ offer (ask/sell price)
						{
							lblBuy.Text = volume;
							if (lblSell.Text.Length > 0 && lblSell.Text[0] == '(') lblSell.Text = string.Empty;
						}
						else if (Bid) // Trade executed @ bid (bid/buy price)
						{
							lblSell.Text = volume;
							if (lblBuy.Text.Length > 0 && lblBuy.Text[0] == '(') lblBuy.Text = string.Empty;
						}
						else
						{
							if (lblBuy.Text.Length == 0)
								lblBuy.Text = volume;
							else
							{
								if (lblBuy.Text.Length > 0 && lblBuy.Text[0] == '(') lblBuy.Text = volume;
								else
								{
									if (lblSell.Text.Length == 0) lblSell.Text = volume;
									else
									{
										if (lblSell.Text.Length > 0 && lblSell.Text[0] == '(') lblSell.Text = volume;
									}
								}
							}
						}
					}
				}
			}
		}
		#endregion
		
		#region lblBuy_MouseDown
		/// <summary>
		/// Does nothing without an instrument or at price 0. A left click with working buy-side
		/// orders that are not ATM stops or targets raises an Update that moves them here, using
		/// the first order's type; a left click with none of them inserts a buy limit. A middle
		/// click places a stop-limit or stop-market buy.
		/// </summary>
		private void lblBuy_MouseDown(object sender, MouseEventArgs e)
		{
			if (Instrument == null) return;
			if (Price == 0) return;

			if (orderCollection.Count > 0 && e.Button == MouseButtons.Left)
			{
				OrderCollection orders = new OrderCollection();
				foreach (Order order in orderCollection)
					if (AtmStrategy.IsStop(order) == false && AtmStrategy.IsTarget(order) == false)
						if (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)
							orders.Add(order);
				
				if (orders.Count > 0)
				{
					// The return stops the Insert below from firing as well.
					orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Buy, 1, Operation.Update, orders, orders[0].OrderType, price, 0, 0, MouseButtons.Left));
					return;
				}
			}
		
			if (e.Button == MouseButtons.Left)
				orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Buy, 1, Operation.Insert, null, OrderType.Limit, Price, 0, 0, MouseButtons.Left));
			
			else if (e.Button == MouseButtons.Middle)
			{
				// if control key is down and stop market is the default, or control key is up and stop market is NOT the default, send a stop limit otherwise send a stop market
				if ((Control.ModifierKeys & Keys.Control) == Keys.Control && StopMarketDefault || (Control.ModifierKeys & Keys.Control) != Keys.Control && !StopMarketDefault)
				{
					// Ignores the click while the selector is open, so a second order cannot start
					// before the first is finished.
					if (quantitySelector.Visible) return;
					
					// The offset comes from the PriceLadder two parents above the cancel label; if
					// the cast or the conversion throws, the selector opens so the offset can be
					// entered by hand.
					try
					{
						int offSet = 0;
						// This cast and the SuperDom casts elsewhere rely on the label,
						// PriceLadder, SuperDom nesting of the controls.
						offSet = Convert.ToInt32(((PriceLadder)Row.BuyCancelLabel.Parent.Parent).StopLimitOffset);
						
						// if we are able to convert the stop limit modifier send immediately otherwise bring up the quantity selector
						orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Buy, 1, Operation.Insert, null, OrderType.StopLimit, price, 0, offSet, MouseButtons.Left));
					}
					catch
					{
						quantitySelector.ReverseLayout = false;
						quantitySelector.Location = new Point(lblBuyQty.Location.X, lblBuyQty.Location.Y - 2);
						
						quantitySelector.LimitOffset = true;
						// The handler removes itself when the selector closes, so each opening
						// path subscribes once and a close must follow.
						quantitySelector.VisibleChanged += new EventHandler(quantitySelector_VisibleChanged);
						quantitySelector.Visible = true;
					}
				}
				else orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Buy, 1, Operation.Insert, null, OrderType.Stop, price, 0, 0, MouseButtons.Left));
			}
		}
		#endregion

		#region lblBuySell_MouseEnter
		/// <summary>
		/// With orders present, collects the hovered side's orders (Buy and BuyToCover, or Sell and
		/// SellShort) and raises RowEntered. The collection stays null when that side has none, and
		/// the action passed is always Sell, so the side is carried only by the orders. The ladder
		/// then takes focus if the SuperDom says it lacks it, and the label is highlighted only
		/// while it shows its plain color.
		/// </summary>
		private void lblBuySell_MouseEnter(object sender, EventArgs e)
		{
			Label lb = (Label)sender;
			
			if (orderCollection.Count > 0)
			{
				OrderCollection ocOrderings = null;
				OrderAction oa = lb == lblBuy ? OrderAction.Buy : OrderAction.Sell;
				foreach (Order order in orderCollection)
					if ((oa == OrderAction.Buy && (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover) || (oa == OrderAction.Sell && (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort))))
					{
						if (ocOrderings == null) ocOrderings = new OrderCollection();
						ocOrderings.Add(order);
					}
				
				rowEntered.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Sell, 1, Operation.Insert, ocOrderings, OrderType.Limit, 0, 0, 0, MouseButtons.Left));
			}

			if (!((SuperDom)Row.BuyCancelLabel.Parent.Parent.Parent).PriceLadderHasFocus)
			{ 
				((PriceLadder)Row.BuyCancelLabel.Parent.Parent).Focus();
 				((SuperDom)Row.BuyCancelLabel.Parent.Parent.Parent).PriceLadderHasFocus = true;
			}
			
			// A label colored for an order or for a stop or target keeps that color instead of the
			// highlight.
			if ((lb == lblBuy && lb.BackColor != buyBackColor) || (lb == lblSell && lb.BackColor != sellBackColor))	return;

			lb.BackColor = HighLightColor;
			if (lblPrice.BackColor == PriceBackColor) lblPrice.BackColor = HighLightColor;
		}
		#endregion
		
		#region lblBuySell_MouseLeave
		/// <summary>
		/// Clears the ladder's SelectedOrders and undoes only the highlight, leaving any order
		/// color as it is.
		/// </summary>
		private void lblBuySell_MouseLeave(object sender, EventArgs e)
		{
			if (((PriceLadder)Row.BuyCancelLabel.Parent.Parent).SelectedOrders != null)
				((PriceLadder)Row.BuyCancelLabel.Parent.Parent).SelectedOrders = null;

			Label lb = (Label)sender;
			if (lb.BackColor == HighLightColor) lb.BackColor = (lb == lblBuy ? buyBackColor : sellBackColor);
			if (lblPrice.BackColor == HighLightColor) lblPrice.BackColor = PriceBackColor;
		}
		#endregion

		#region lblCancel_Click
		/// <summary>
		/// Collects the clicked side's orders and raises a Remove for them; the action passed is
		/// always Buy. The collection can be empty when only the other side has orders.
		/// </summary>
		private void lblCancel_Click(object sender, EventArgs e)
		{
			if (orderCollection.Count == 0)	return;
		
			OrderCollection ocOrderings = new OrderCollection();
			OrderAction oa = lblBuyCancel.Equals(sender) ? OrderAction.Buy : OrderAction.Sell;
			
			foreach (Order order in orderCollection)
				if ((oa == OrderAction.Buy && (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover) || (oa == OrderAction.Sell && (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort))))
					ocOrderings.Add(order);

			orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Buy, 0, Operation.Remove, ocOrderings, OrderType.Limit, price, 0, 0, MouseButtons.Left));
		}
		#endregion
		
		#region lblCancel_MouseEnter
		/// <summary>
		/// Builds a new 14-point bold font from the base font name on each enter; leave puts the
		/// base font back.
		/// </summary>
		private void lblCancel_MouseEnter(object sender, EventArgs e)
		{
			Label lb = (Label)sender;
			lb.Font = new Font(Font.Name, 14, FontStyle.Bold);
		}
		#endregion
		
		#region lblCancel_MouseLeave
		private void lblCancel_MouseLeave(object sender, EventArgs e)
		{
			Label lb = (Label)sender;
			lb.Font = font;
		}
		#endregion

		#region lblPrice_MouseDown
		/// <summary>
		/// A left click moves any ATM stop, target or simulated stop orders at this row to this
		/// price using the first one's action and type, or raises an Update with no orders when
		/// there are none. A middle click raises an Update whose second argument depends on Ctrl.
		/// </summary>
		private void lblPrice_MouseDown(object sender, MouseEventArgs e)
		{
			if (Instrument == null) return;
			if (Price == 0) return;
			
			if (e.Button == MouseButtons.Left) 
			{
				OrderCollection orders = new OrderCollection();
				foreach (Order order in orderCollection)
					if (AtmStrategy.IsStop(order) == true || AtmStrategy.IsTarget(order) == true || AtmStrategy.IsSimStop(order) == true) orders.Add(order);
					
				if (orders.Count > 0)
					orderChange.Invoke(this, new PriceLadderRowEventArgs(orders[0].OrderAction, 2, Operation.Update, orders, orders[0].OrderType, Price, 0, 0, MouseButtons.Left));
				else
					orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Buy, 2, Operation.Update, null, OrderType.Limit, Price, 0, 0, MouseButtons.Left));	
			}
			else if (e.Button == MouseButtons.Middle)
			{
				// Compares ModifierKeys for equality, so Ctrl together with Shift or Alt takes the
				// else branch, unlike the bitmask tests in the buy and sell handlers.
				if (Control.ModifierKeys == Keys.Control)
					orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Buy, 10, Operation.Update, null, OrderType.Limit, Price, 0, 0, MouseButtons.Middle));
				else
					orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Buy, 2, Operation.Update, null, OrderType.Limit, Price, 0, 0, MouseButtons.Middle));
			}
		}
		#endregion
		
		#region lblPrice_MouseEnter
		/// <summary>
		/// Full-row hover only: each label is highlighted only while it shows its own plain color.
		/// </summary>
		private void lblPrice_MouseEnter(object sender, EventArgs e)
		{
			if (FullRowHighlight == false) return;
		
			if (lblBuy.BackColor == BuyBackColor) lblBuy.BackColor = HighLightColor;
			if (lblPrice.BackColor == PriceBackColor) lblPrice.BackColor = HighLightColor;
			if (lblSell.BackColor == SellBackColor) lblSell.BackColor = HighLightColor;
		}
		#endregion
		
		#region lblPrice_MouseLeave
		private void lblPrice_MouseLeave(object sender, EventArgs e)
		{
			// Raised before the FullRowHighlight check, so listeners hear about every leave of the
			// price label.
			rowLeave.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Sell, 2, Operation.Insert, null, OrderType.Limit, 0, 0, 0, MouseButtons.Left));
		
			if (FullRowHighlight == false) return;
		
			if (lblBuy.BackColor == HighLightColor) lblBuy.BackColor = BuyBackColor;
			if (lblPrice.BackColor == HighLightColor) lblPrice.BackColor = PriceBackColor;
			if (lblSell.BackColor == HighLightColor) lblSell.BackColor = SellBackColor;
		}
		#endregion
		
		#region lblQty_MouseDown
		/// <summary>
		/// Opens the selector over the clicked quantity label to change the total of that side's
		/// orders. A dynamic ladder must be on hold first, and a label in its plain or simulation
		/// color has no working order, so the click is ignored. The selector starts one increment
		/// above or below the remaining quantity: with 5 remaining and an increment of 1, a left
		/// click starts at 6 and any other button at 4, while exactly 1 remaining stays at 1.
		/// </summary>
		private void lblQty_MouseDown(object sender, MouseEventArgs e)
		{
			if (orderCollection.Count == 0 || quantitySelector.Visible) return;
			if (((SuperDom)Row.BuyCancelLabel.Parent.Parent.Parent).Dynamic && !((SuperDom)Row.BuyCancelLabel.Parent.Parent.Parent).priceLadder1.Hold)
			{
				MessageBox.Show("You must first suspend the price ladder display via the 'HOLD' button or holding down the 'Space Bar' key before modifying the quanity of an order", "Warning");
				return;
			}
			
			int quantity = 0;
			
			if (lblBuyQty.Equals(sender))
			{
				if (lblBuyQty.BackColor == backGroundColor || lblBuyQty.BackColor == SimulationBackColor) return;
				quantitySelector.ReverseLayout = false;
				quantitySelector.Location = new Point(lblBuyQty.Location.X, lblBuyQty.Location.Y - 2);
				// The cancel "X" is hidden while the selector covers the row;
				// quantitySelector_VisibleChanged puts it back.
				lblBuyCancel.Text = "";
			}
			else
			{
				if (lblSellQty.BackColor == backGroundColor || lblSellQty.BackColor == SimulationBackColor) return;
				quantitySelector.ReverseLayout = true;
				// Sell side is right-aligned to the quantity label and laid out reversed;
				// ReverseLayout is what later tells the handlers which side is being edited.
				quantitySelector.Location = new Point(lblSellQty.Location.X + lblSellQty.Width - quantitySelector.Width, lblSellQty.Location.Y - 2);
				lblSellCancel.Text = "";
			}
			
			foreach (Order order in orderCollection)
				if ((!quantitySelector.ReverseLayout && (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)) 
					|| (quantitySelector.ReverseLayout && (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort)))
					quantity += (order.Quantity - order.Filled);

			// Uses the connection options of the first order in the collection, whichever side it
			// is on.
			quantitySelector.SetInstrumentProvider(Instrument, orderCollection[0].Connection.Options);
			quantitySelector.LimitOffset = false;
			quantitySelector.Quantity = e.Button == MouseButtons.Left ? quantity + quantitySelector.Increment : (quantity == quantitySelector.Increment ? quantitySelector.Increment : quantity - quantitySelector.Increment);
			quantitySelector.VisibleChanged += new EventHandler(quantitySelector_VisibleChanged);
			quantitySelector.Visible = true;
		}
		#endregion
		
		#region lblSell_MouseDown
		/// <summary>
		/// Mirror of lblBuy_MouseDown for the sell side, using Sell and SellShort orders and a
		/// right-aligned selector when the offset has to be entered.
		/// </summary>
		private void lblSell_MouseDown(object sender, MouseEventArgs e)
		{
			if (Instrument == null) return;
			if (Price == 0) return;
			
			if (orderCollection.Count > 0 && e.Button == MouseButtons.Left)
			{
				OrderCollection orders = new OrderCollection();
				foreach (Order order in orderCollection)
					if (AtmStrategy.IsStop(order) == false && AtmStrategy.IsTarget(order) == false)
						if (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort)
							orders.Add(order);
																				 
				if (orders.Count > 0)
				{
					// The return stops the sell limit Insert below from firing as well.
					orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Sell, 3, Operation.Update, orders, orders[0].OrderType, Price, 0, 0, MouseButtons.Left));
					return;
				}
			}
			
			if (e.Button == MouseButtons.Left)
				orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Sell, 3, Operation.Insert, null, OrderType.Limit, Price, 0, 0, MouseButtons.Left));
			
			else if (e.Button == MouseButtons.Middle)
			{
				// if control key is down and stop market is the default, or control key is up and stop market is NOT the default, send a stop limit otherwise send a stop market
				if ((Control.ModifierKeys & Keys.Control) == Keys.Control && StopMarketDefault || (Control.ModifierKeys & Keys.Control) != Keys.Control && !StopMarketDefault)
				{
					// Ignores the click while the selector is already open.
					if (quantitySelector.Visible) return;
					
					try
					{
						int offSet = 0;
						offSet = Convert.ToInt32(((PriceLadder)Row.BuyCancelLabel.Parent.Parent).StopLimitOffset);
						
						// if we are able to convert the stop limit modifier send immediately otherwise bring up the quantity selector
						orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Sell, 3, Operation.Insert, null, OrderType.StopLimit, price, 0, offSet, MouseButtons.Left));
					}
					catch
					{
						quantitySelector.ReverseLayout = true;
						quantitySelector.Location = new Point(lblSellQty.Location.X + lblSellQty.Width - quantitySelector.Width, lblSellQty.Location.Y - 2);
				
						quantitySelector.LimitOffset = true;
						quantitySelector.VisibleChanged += new EventHandler(quantitySelector_VisibleChanged);
						quantitySelector.Visible = true;
					}
				}
				else orderChange.Invoke(this, new PriceLadderRowEventArgs(OrderAction.Sell, 3, Operation.Insert, null, OrderType.Stop, price, 0, 0, MouseButtons.Left));
			}
		}
		#endregion

		#region LimitOrderBackColor
		/// <summary>
		/// Retints buy or sell labels that currently show the limit-order color.
		/// </summary>
		public Color LimitOrderBackColor
		{
			get { return limitOrderBackColor; }
			set
			{
				if (lblBuy.BackColor == limitOrderBackColor) lblBuy.BackColor = value;
				if (lblSell.BackColor == limitOrderBackColor) lblSell.BackColor = value;
				limitOrderBackColor = value;
			}
		}
		#endregion
		
		#region OrderChange
		/// <summary>
		/// The handlers call orderChange.Invoke with no null check, so a subscriber must be
		/// attached before the labels receive clicks.
		/// </summary>
		public event PriceLadderRowEventHandler OrderChange
		{
			add { orderChange += value; }
			remove	{ orderChange -= value; }
		}
		#endregion

		#region Price
		public double Price
		{
			// Rounds to tick size only when an instrument is set; RepaintMarketDataDisplay's Price
			// = Price therefore stores the rounded value.
			get { return Instrument == null ? price : Instrument.MasterInstrument.Round2TickSize(price); }
			set
			{
				price = value;
				if (value != 0)
					PriceFormat();
				else
				{
					priceString = string.Empty;
					lblPrice.Text = string.Empty;
				}
			}
		}
		
		/// <summary>
		/// Writes both priceString and the label, so any "(n) " last-volume prefix is dropped.
		/// Non-CFD currency prices show only the minor part padded to two digits, plus an
		/// apostrophe and the sub-pip digit when sub-pip support is on: minor 5 and sub-pip 3 give
		/// "05'3", and sub-pip 0 gives "05'0". All other instruments use FormatPrice.
		/// </summary>
		private void PriceFormat()
		{
			if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency && !Instrument.MasterInstrument.IsCfd)
			{
				double currencyMajor				= 0;
				double currencyMinor				= 0;
				bool currencyBouncingFinalDecimal	= false;
				double subPip						= 0;

				Instrument.MasterInstrument.DeConstructCurrencyPrice(price, ref currencyMajor, ref currencyMinor, ref subPip, ref currencyBouncingFinalDecimal);
				if (MasterInstrument.SubPipSupport != SubPipSupport.None)
					priceString = (currencyMinor < 10 ? "0" + currencyMinor.ToString(Globals.CurrentCulture) : currencyMinor.ToString(Globals.CurrentCulture)) + "'" + (subPip > 0 ? subPip.ToString(Globals.CurrentCulture) : "0");
				else priceString = currencyMinor < 10 ? "0" + currencyMinor.ToString(Globals.CurrentCulture) : currencyMinor.ToString(Globals.CurrentCulture);
			}
			else priceString = Instrument.MasterInstrument.FormatPrice(price, Globals.CurrentCulture);
			lblPrice.Text = priceString;
		}
		#endregion
		
		#region PriceBackColor
		/// <summary>
		/// Compares through the property, which still returns the old color, so only a plain price
		/// label is recolored.
		/// </summary>
		public Color PriceBackColor
		{
			get { return priceBackColor; }
			set
			{
				if (lblPrice.BackColor == PriceBackColor) lblPrice.BackColor = value;
				priceBackColor = value;
			}
		}
		#endregion

		#region ProfitTargetBackColor
		/// <summary>
		/// Also recolors the price label, since a target paints the whole row.
		/// </summary>
		public Color ProfitTargetBackColor
		{
			get { return profitTargetBackColor; }
			set
			{
				if (lblBuy.BackColor == profitTargetBackColor) lblBuy.BackColor = value;
				if (lblPrice.BackColor == profitTargetBackColor) lblPrice.BackColor = value;
				if (lblSell.BackColor == profitTargetBackColor) lblSell.BackColor = value;
				profitTargetBackColor = value;
			}
		}
		#endregion
		
		#region QuantitySelector
		/// <summary>
		/// Supplied from outside and must be set before any click; UpdateOrderDisplay compares its
		/// position with this row's labels to decide whether it is open here.
		/// </summary>
		public QuantitySelector QuantitySelector
		{
			set { quantitySelector = value; }
		}
		#endregion
		
		#region quantitySelector_VisibleChanged
		/// <summary>
		/// Runs on both show and hide; the work happens on hide, after the handler removes itself.
		/// In offset mode, OK inserts a stop-limit with the entered value as the offset and cancel
		/// does nothing. In quantity mode the cancel "X" comes back first, and then, if OK was
		/// pressed and the new total differs from the summed Quantity of that side's orders, an
		/// Update carrying the new quantity is raised.
		/// </summary>
		private void quantitySelector_VisibleChanged(object sender, EventArgs e)
		{
			if (quantitySelector.Visible) return;
			
			quantitySelector.VisibleChanged -= new EventHandler(quantitySelector_VisibleChanged);
			
			if (quantitySelector.LimitOffset && !quantitySelector.Ok) return;
			
			if (quantitySelector.LimitOffset)
			{
				orderChange.Invoke(this, new PriceLadderRowEventArgs(quantitySelector.ReverseLayout ? OrderAction.Sell : OrderAction.Buy, (quantitySelector.ReverseLayout ? 3 : 1), Operation.Insert, null,  OrderType.StopLimit, price, 0, quantitySelector.Quantity, MouseButtons.Left));
				return;
			}
			
			// The cancel label is restored even when the dialog was cancelled, undoing the
			// blanking done in lblQty_MouseDown.
			if (quantitySelector.ReverseLayout)
				lblSellCancel.Text = "X";
			else
				lblBuyCancel.Text = "X";
			
			if (!quantitySelector.Ok) return;
			
			int quantity = 0;
			OrderCollection orders = new OrderCollection();
			foreach (Order order in orderCollection)
				if ((!quantitySelector.ReverseLayout && (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)) 
					|| (quantitySelector.ReverseLayout && (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort)))
				{	
					orders.Add(order);
					// Sums the full Quantity of each order, while lblQty_MouseDown subtracted
					// Filled.
					quantity += order.Quantity;
				}
			
			if (orders.Count > 0 && quantitySelector.Quantity != quantity)
				orderChange.Invoke(this, new PriceLadderRowEventArgs(quantitySelector.ReverseLayout ? OrderAction.Sell : OrderAction.Buy, 0, Operation.Update, orders, orders[0].OrderType, Price, quantitySelector.Quantity, 0, MouseButtons.Left));
		}	
		#endregion
		
		#region RemoveOrder
		/// <summary>
		/// Repaints at once so the removed order's tag and quantity disappear.
		/// </summary>
		public void RemoveOrder(Order order)
		{
			orderCollection.Remove(order);
			RepaintDisplay();
		}
		#endregion
		
		#region RepaintDisplay()
		/// <summary>
		/// Clears every label to its base state, then walks the orders. Per side it sums the
		/// remaining quantity, counts the orders, keeps the state of the last order seen and notes
		/// any Initialized order run by a SimulatedStop strategy. The first target or stop found
		/// paints buy, price and sell in its color; other orders tag their label. The quantity
		/// labels then show "X", a state color and the total with an "s" when there are several
		/// orders: buys of 3 and 2 with 1 filled show "4s". Last comes back on top of the price
		/// color.
		/// </summary>
		public void RepaintDisplay()
		{
			resetRequired = true;
			
			lblBuy.Font = fontRegular;
			lblBuy.BackColor = BuyBackColor;
			if (lblBuy.Text.Length > 0) lblBuy.Text = string.Empty;
			if (lblBuyCancel.Text.Length > 0) lblBuyCancel.Text = string.Empty;
			lblBuyQty.BackColor = GetBackColor;
			if (lblBuyQty.Text.Length > 0) lblBuyQty.Text = string.Empty;

			lblPrice.BackColor = PriceBackColor;

			lblSell.Font = fontRegular;
			lblSell.BackColor = SellBackColor;
			if (lblSell.Text.Length > 0) lblSell.Text = string.Empty;
			if (lblSellCancel.Text.Length > 0) lblSellCancel.Text = string.Empty;
			lblSellQty.BackColor = GetBackColor;
			if (lblSellQty.Text.Length > 0) lblSellQty.Text = string.Empty;

			OrderState bidOrderState = OrderState.Unknown;
			OrderState askOrderState = OrderState.Unknown;
			
			if (orderCollection.Count > 0)
			{
				int bidQuantity = 0;
				int askQuantity = 0;
				int bidOrders = 0;
				int askOrders = 0;
				bool foundStopOrTarget = false;
				bool foundBuySimStop = false;
				bool foundSellSimStop = false;
			
				foreach (Order order in orderCollection)
				{	
					if (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)
					{
						bidQuantity	+= (order.Quantity - order.Filled);
						bidOrderState = order.OrderState;
						bidOrders++;
						
						// a pending simulated stop is shown in yellow in the quantity column
						if (foundBuySimStop == false && order.OrderState == OrderState.Initialized)
							foreach (StrategyBase s in order.Account.Strategies.FindByOrder(order))
								if (s is SimulatedStop)
								{
									foundBuySimStop = true;
									break;
								}
					}
					else
					{
						askQuantity += (order.Quantity - order.Filled);
						askOrderState = order.OrderState;
						askOrders++;
						
						// a pending simulated stop is shown in yellow in the quantity column
						if (foundSellSimStop == false && order.OrderState == OrderState.Initialized)
							foreach (StrategyBase s in order.Account.Strategies.FindByOrder(order))
								if (s is SimulatedStop)
								{
									foundSellSimStop = true;
									break;
								}
					}
					
					// Targets skip the per-order tag through continue, so a target never writes
					// LMT, STP or SLM.
					if (AtmStrategy.IsTarget(order))
					{
						if (foundStopOrTarget == false)
						{
							foundStopOrTarget = true;
							Color newColor = AtmStrategy.IsTarget(order) == true ? ProfitTargetBackColor : StopLossBackColor;
							lblBuy.BackColor	= newColor;
							lblPrice.BackColor = newColor;
							lblSell.BackColor	= newColor;
							
							// Re-running the volume setters puts back the volume text that the
							// clear at the top removed.
							if (BidVolume > 0) BidVolume = BidVolume;
							if (AskVolume > 0) AskVolume = AskVolume;
						}
						continue;
					}
					
					// Ordinary orders are tagged on their side; Initialized ones show SLM for a
					// limit and STP otherwise, in the stop-limit or stop-market color.
					if ((AtmStrategy.IsStop(order) == false)  && (AtmStrategy.IsSimStop(order) == false))
					{
						Label lbl = order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? lblBuy : lblSell;
					
						// single limit/stop order
						if (order.OrderState == OrderState.Initialized)
						{
							lbl.Text = order.OrderType == OrderType.Limit ? "SLM" : "STP";
							lbl.BackColor = order.OrderType == OrderType.Limit ? StopLimitOrderBackColor : StopMarketOrderBackColor;
						}
						else
						{						
							switch(order.OrderType)
							{
								case OrderType.Limit:
									// Appends the depth volume with no space, for example "LMT12";
									// the volume setters later rebuild it from the first three
									// characters.
									lbl.Text = lbl == lblBuy ? (BidVolume > 0 ? "LMT" + BidVolume.ToString() : "LMT") : (AskVolume > 0 ? "LMT" + AskVolume.ToString() : "LMT");
									lbl.BackColor = LimitOrderBackColor;
									break;
								case OrderType.Stop:
									lbl.Text = "STP";
									lbl.BackColor = StopMarketOrderBackColor;
									break;
								case OrderType.StopLimit:
									lbl.Text = "SLM";
									lbl.BackColor = StopLimitOrderBackColor;
									break;
							}
						}
					}
					else if (foundStopOrTarget == false)
					{
						foundStopOrTarget = true;
						Color newColor = AtmStrategy.IsTarget(order) == true ? ProfitTargetBackColor : StopLossBackColor;
						lblBuy.BackColor	= newColor;
						lblPrice.BackColor = newColor;
						lblSell.BackColor	= newColor;
						
						if (BidVolume > 0) BidVolume = BidVolume;
						if (AskVolume > 0) AskVolume = AskVolume;
					}
				}

				// Unknown means no buy-side order was seen, so the buy quantity and cancel labels
				// stay cleared.
				if (bidOrderState != OrderState.Unknown)
				{
					lblBuyCancel.Text = "X";

					// A pending simulated stop wins over the state color.
					if (foundBuySimStop == true) lblBuyQty.BackColor = Color.Yellow;
					else 
					{
						switch(bidOrderState)
						{
							case OrderState.PendingChange:
							case OrderState.PendingSubmit:
								lblBuyQty.BackColor = Color.Orange;
								break;
							case OrderState.Accepted:
								lblBuyQty.BackColor = Color.LightBlue;
								break;
							case OrderState.Working:
							case OrderState.PartFilled:
								lblBuyQty.BackColor = Color.Lime;
								break;
							case OrderState.PendingCancel:
								lblBuyQty.BackColor = Color.Red;
								break;
						}
					}
					
					if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
						lblBuyQty.Text = (bidOrders > 1 ? Globals.FormatQuantity(bidQuantity, false) + "s" : Globals.FormatQuantity(bidQuantity, false));
					else
						lblBuyQty.Text = (bidOrders > 1 ? bidQuantity.ToString() + "s" : bidQuantity.ToString());
				}

				// Same rendering for the sell side using the sell-side totals.
				if (askOrderState != OrderState.Unknown)
				{
					lblSellCancel.Text = "X";
					
					if (foundSellSimStop == true) lblSellQty.BackColor = Color.Yellow;
					else 
					{
						switch(askOrderState)
						{
							case OrderState.PendingChange:
							case OrderState.PendingSubmit:
								lblSellQty.BackColor = Color.Orange;
								break;
							case OrderState.Accepted:
								lblSellQty.BackColor = Color.LightBlue;
								break;
							case OrderState.Working:
							case OrderState.PartFilled:
								lblSellQty.BackColor = Color.Lime;
								break;
							case OrderState.PendingCancel:
								lblSellQty.BackColor = Color.Red;
								break;
						}
					}
					if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
						lblSellQty.Text = (askOrders > 1 ? Globals.FormatQuantity(askQuantity, false) + "s" : Globals.FormatQuantity(askQuantity, false));
					else
						lblSellQty.Text = (askOrders > 1 ? askQuantity.ToString() + "s" : askQuantity.ToString());
				}
			}

			// Without orders the market data is redrawn in full; otherwise only the volume of a
			// side that has no orders is put back, since the order branch already handled the
			// others.
			if (orderCollection.Count == 0)			RepaintMarketDataDisplay();
			else if (bidOrderState == OrderState.Unknown) BidVolume = BidVolume;
			else if (askOrderState == OrderState.Unknown) AskVolume = AskVolume;

			// Last = true reapplies the last-trade color and LastVolume = LastVolume rewrites the
			// "(n)" text that the clear removed; otherwise the price color follows entry price,
			// then daily high, then daily low.
			if (Last)	{ Last = true; LastVolume = LastVolume;	}
			else if (EntryPrice)		lblPrice.BackColor = EntryPriceBackColor;
			else if (DailyHigh)			lblPrice.BackColor = dailyHighColor;
			else if (DailyLow)			lblPrice.BackColor = dailyLowColor;
		}
		#endregion
		
		#region RepaintMarketDataDisplay()
		/// <summary>
		/// Each self-assignment re-runs a setter to redraw its label; a zero volume returns early,
		/// so that label keeps whatever text it had.
		/// </summary>
		public void RepaintMarketDataDisplay()
		{
			resetRequired = true;
			BidVolume = BidVolume;
			AskVolume = AskVolume;
			Price = Price;
		}
		#endregion
		
		#region Reset()
		/// <summary>
		/// Writes the fields directly, not through the setters, so no label logic runs: the volumes
		/// go to zero, which also makes Last read false. Colors come back to their base values, the
		/// price label's weight is matched to the base font and its color to ForeColor, and the
		/// orders and the entry, daily high and daily low flags are cleared. Hold and simulation
		/// colors stay because GetBackColor is used.
		/// </summary>
		public void Reset()
		{
			if (resetRequired == false) return;

			resetRequired = false;
			
			askVolume = 0;
			bidVolume = 0;
			lastVolume = 0;
			
			lblBuy.BackColor = BuyBackColor;
			if (lblBuy.Text.Length > 0) lblBuy.Text = string.Empty;
			if (lblBuyQty.Text.Length > 0) lblBuyQty.Text = string.Empty;
			lblBuyQty.BackColor = GetBackColor;
			if (lblBuyCancel.Text.Length > 0) lblBuyCancel.Text = string.Empty;
			
			lblPrice.BackColor = PriceBackColor;
			if (!Font.Bold && lblPrice.Font.Bold) lblPrice.Font = fontRegular;
			else if (Font.Bold && !lblPrice.Font.Bold) lblPrice.Font = fontBold;
			lblPrice.ForeColor = ForeColor;
			
			lblSell.BackColor = SellBackColor;
			if (lblSell.Text.Length > 0) lblSell.Text = string.Empty;
			if (lblSellCancel.Text.Length > 0) lblSellCancel.Text = string.Empty;
			if (lblSellQty.Text.Length > 0) lblSellQty.Text = string.Empty;
			lblSellQty.BackColor = GetBackColor;
			
			orderCollection.Clear();
			
			entryPrice = false;
			dailyHigh = false;
			dailyLow = false;
		}
		#endregion
		
		#region Row
		/// <summary>
		/// Also the way the handlers reach the PriceLadder and SuperDom through the cancel label's
		/// parents.
		/// </summary>
		public PriceLadderRows.Row Row
		{
			get { return row; }
		}
		#endregion

		#region RowEntered
		/// <summary>
		/// Raised from lblBuySell_MouseEnter only when the row has orders, and invoked without a
		/// null check.
		/// </summary>
		public event PriceLadderRowEventHandler RowEntered
		{
			add { rowEntered += value; }
			remove { rowEntered -= value; }
		}
		#endregion

		#region RowLeave
		/// <summary>
		/// Raised on every leave of the price label, invoked without a null check.
		/// </summary>
		public event PriceLadderRowEventHandler RowLeave
		{
			add { rowLeave += value; }
			remove { rowLeave -= value; }
		}
		#endregion
		
		#region SellBackColor
		/// <summary>
		/// Compares through the property, so only a plain sell label is recolored.
		/// </summary>
		public Color SellBackColor
		{
			get { return sellBackColor; }
			set
			{
				if (lblSell.BackColor == SellBackColor) lblSell.BackColor = value;
				this.sellBackColor = value;
			}
		}
		#endregion
	
		#region Simulation
		/// <summary>
		/// While Hold is on only the flag is stored and the colors stay put; GetBackColor applies
		/// simulation once hold is released. backGroundColor starts as SystemColors.Control and is
		/// not reassigned in this class, so the two comparisons test the same color.
		/// </summary>
		public bool Simulation
		{
			get { return simulation; }
			set
			{
				if (value != false && !Hold)
				{
					if (lblBuyQty.BackColor == SystemColors.Control)	lblBuyQty.BackColor		= SimulationBackColor;
					if (lblSellQty.BackColor == SystemColors.Control)	lblSellQty.BackColor	= SimulationBackColor;
					lblBuyCancel.BackColor	= SimulationBackColor;
					lblSellCancel.BackColor	= SimulationBackColor;
				}
				else if (!Hold) 
				{
					if (lblBuyQty.BackColor == SimulationBackColor)		lblBuyQty.BackColor		= backGroundColor;
					if (lblSellQty.BackColor == SimulationBackColor)	lblSellQty.BackColor	= backGroundColor;
					lblBuyCancel.BackColor	= backGroundColor;
					lblSellCancel.BackColor	= backGroundColor;
				}
				
				simulation = value; 
			}
		}
		#endregion

		#region SimulationBackColor
		/// <summary>
		/// Retints only the quantity and cancel labels that currently show the simulation color.
		/// </summary>
		public Color SimulationBackColor
		{
			get { return simulationBackColor; }
			set
			{
				if (lblBuyQty.BackColor == SimulationBackColor) lblBuyQty.BackColor = value;
				if (lblSellQty.BackColor == SimulationBackColor) lblSellQty.BackColor = value;
				if (lblBuyCancel.BackColor == SimulationBackColor) lblBuyCancel.BackColor = value;
				if (lblSellCancel.BackColor == SimulationBackColor) lblSellCancel.BackColor = value;
				simulationBackColor = value;
			}
		}
		#endregion

		#region StopLimitOrderBackColor
		/// <summary>
		/// Retints buy or sell labels that currently show the stop-limit color, which also marks
		/// Initialized limit orders.
		/// </summary>
		public Color StopLimitOrderBackColor
		{
			get { return stopLimitOrderBackColor; }
			set
			{
				if (lblBuy.BackColor == stopLimitOrderBackColor) lblBuy.BackColor =  value;
				if (lblSell.BackColor == stopLimitOrderBackColor) lblSell.BackColor =  value;
				stopLimitOrderBackColor = value;
			}
		}
		#endregion

		#region StopLossBackColor
		/// <summary>
		/// Also recolors the price label, since a stop paints the whole row.
		/// </summary>
		public Color StopLossBackColor
		{
			get { return stopLossBackColor; }
			set
			{
				if (lblBuy.BackColor == stopLossBackColor) lblBuy.BackColor =  value;
				if (lblPrice.BackColor == stopLossBackColor) lblPrice.BackColor =  value;
				if (lblSell.BackColor == stopLossBackColor) lblSell.BackColor =  value;
				stopLossBackColor = value;
			}
		}
		#endregion
		
		#region StopMarketDefault
		/// <summary>
		/// Read by the middle-click handlers: Ctrl inverts it, so with a false default a plain
		/// middle click places a stop-limit and Ctrl plus middle click a stop-market.
		/// </summary>
		public bool StopMarketDefault
		{
			get { return stopMarketDefault; }
			set { stopMarketDefault = value; }
		}
		#endregion
		
		#region StopMarketOrderBackColor
		/// <summary>
		/// Retints buy or sell labels that currently show the stop-market color.
		/// </summary>
		public Color StopMarketOrderBackColor
		{
			get { return stopMarketOrderBackColor; }
			set
			{
				if (lblBuy.BackColor == stopMarketOrderBackColor) lblBuy.BackColor = value;
				if (lblSell.BackColor == stopMarketOrderBackColor) lblSell.BackColor = value;
				stopMarketOrderBackColor = value;
			}
		}
		#endregion
	
		#region UpdateOrderDisplay
		/// <summary>
		/// A known order that has reached a terminal state is removed; an unknown order is added
		/// only if it has not. A terminal order not already here is ignored, and the row is
		/// repainted in every case.
		/// </summary>
		public void UpdateOrderDisplay(Order order)
		{
			if (orderCollection.Contains(order))
			{
				// we check for filled state because it is possible for this row not to be displayed when this code is executed
				if (order.TerminatedState == true)
				{
					orderCollection.Remove(order);
					
					// only check where our quantitySelector is visible - we don't want to close the control if the same order was
					// modified from the API and the user has their quantity selector open to modify a second order
					if (quantitySelector.Visible && (
						((order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort)
							&& quantitySelector.ReverseLayout && quantitySelector.Location.Y == lblSellQty.Location.Y - 2)
							|| ((order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)
							&& !quantitySelector.ReverseLayout && quantitySelector.Location.Y == lblSellQty.Location.Y - 2)))
					{
						// Unsubscribing before hiding keeps quantitySelector_VisibleChanged from
						// running, so closing here sends no Update; the RepaintDisplay that
						// follows rewrites the cancel labels.
						quantitySelector.VisibleChanged -= new EventHandler(quantitySelector_VisibleChanged);
						quantitySelector.Visible = false;
					}
				}
			}
			else if (!order.TerminatedState) orderCollection.Add(order);
			RepaintDisplay();
		}
		#endregion
	}
}
