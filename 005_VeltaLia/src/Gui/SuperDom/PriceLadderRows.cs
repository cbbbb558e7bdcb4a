/*
 * Lays out a price ladder as a grid of bordered, centred labels. There are two header lines at the
 * top, a variable number of seven-cell price rows below them, and one or two lines of quick
 * buttons under the last row. Every horizontal position comes from the shared columnX edges, and
 * every label is made by NewLabel, which also adds it to this control. SetDisplayRows replaces the
 * price rows and then calls Arrange, which moves the quick buttons down to follow them and resizes
 * the control; the ShowQuickButtons setter calls Arrange too.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace VeltaLia.Gui.SuperDom
{
	/// <summary>
	/// The labels of the price ladder: the header (position, P/L, hold, collapse, center, the
	/// column titles and the cancel-all cells), one row of seven cells per price, and the quick
	/// buttons below the rows. The PriceLadder wires their events; a PriceLadderRow drives each
	/// price row's cells.
	/// </summary>
	internal class PriceLadderRows : UserControl
	{
		private const int			headerHeight		= 20;
		private const int			rowHeight			= 16;
		/// <summary>
		/// Left edges of the seven columns plus the right edge of the last one: column k spans
		/// columnX[k] to columnX[k+1], so the price column runs from 152 to 256 (104 wide) and 408
		/// is the full width.
		/// </summary>
		private static readonly int[] columnX			= new int[] { 0, 20, 72, 152, 256, 336, 388, 408 };

		/// <summary>
		/// Empty until SetDisplayRows runs, so the constructor's Arrange places the quick buttons
		/// straight under the two header lines, at y = 40.
		/// </summary>
		internal PriceLadderRow[]	displayRows			= new PriceLadderRow[0];
		internal Label				lbl2R1, lbl3R1, lbl4R1;
		internal Label				lblAddTarget, lblRemoveTarget;
		internal Label				lblBuyAsk, lblBuyBid, lblBuyCancelMarket, lblBuyMarket, lblBuyQtyMarket;
		internal Label				lblCancelBuys, lblCancelSells;
		internal Label				lblCenter, lblClose, lblCollapse, lblHold, lblPosition, lblProfitLoss, lblReverse;
		internal Label				lblSellAsk, lblSellBid, lblSellCancelMarket, lblSellMarket, lblSellQtyMarket;
		private bool				showQuickButtons	= true;

		/// <summary>
		/// The cells of one price row.
		/// </summary>
		internal class Row
		{
			internal Label BuyCancelLabel, BuyQuantityLabel, BuyLabel, PriceLabel, SellLabel, SellQuantityLabel, SellCancelLabel;

			internal Label[] Labels
			{
				// Cells in left-to-right column order; a new array is built on each read, and
				// SetDisplayRows walks it to remove and dispose every cell of a row.
				get { return new Label[] { BuyCancelLabel, BuyQuantityLabel, BuyLabel, PriceLabel, SellLabel, SellQuantityLabel, SellCancelLabel }; }
			}
		}

		public PriceLadderRows()
		{
			SuspendLayout();
			lblPosition			= NewLabel("lblPosition", string.Empty, 0, 0, columnX[3], Color.AntiqueWhite);
			lblProfitLoss		= NewLabel("lblProfitLoss", string.Empty, columnX[3], 0, columnX[4] - columnX[3], Color.DarkGray);
			lblCollapse			= NewLabel("lblCollapse", "<", columnX[4], 0, 20, Color.DarkGray);
			// HOLD takes what is left of its column after the 20-wide collapse cell: 336 - 256 -
			// 20 = 60.
			lblHold				= NewLabel("lblHold", "HOLD", columnX[4] + 20, 0, columnX[5] - columnX[4] - 20, Color.DarkGray);
			lblCenter			= NewLabel("lblCenter", "CENTER", columnX[5], 0, columnX[7] - columnX[5], Color.DarkGray);
			lblCancelBuys		= NewLabel("lblCancelBuys", string.Empty, columnX[0], headerHeight, columnX[1], Color.DarkGray);
			lbl2R1				= NewLabel("lbl2R1", "BUY", columnX[1], headerHeight, columnX[3] - columnX[1], Color.DarkGray);
			lbl3R1				= NewLabel("lbl3R1", "PRICE", columnX[3], headerHeight, columnX[4] - columnX[3], Color.DarkGray);
			lbl4R1				= NewLabel("lbl4R1", "SELL", columnX[4], headerHeight, columnX[6] - columnX[4], Color.DarkGray);
			lblCancelSells		= NewLabel("lblCancelSells", string.Empty, columnX[6], headerHeight, columnX[7] - columnX[6], Color.DarkGray);
			// The quick buttons are all created at y = 0, which gives them header height; Arrange
			// sets their real tops.
			lblBuyCancelMarket	= NewLabel("lblBuyCancelMarket", string.Empty, columnX[0], 0, columnX[1], Color.AntiqueWhite);
			lblBuyQtyMarket		= NewLabel("lblBuyQtyMarket", string.Empty, columnX[1], 0, columnX[2] - columnX[1], Color.AntiqueWhite);
			lblBuyMarket		= NewLabel("lblBuyMarket", "MARKET", columnX[2], 0, columnX[3] - columnX[2], Color.Gainsboro);
			lblClose			= NewLabel("lblClose", "CLOSE", columnX[3], 0, 52, Color.AntiqueWhite);
			lblReverse			= NewLabel("lblReverse", "REV", columnX[3] + 52, 0, 52, Color.AntiqueWhite);
			lblSellMarket		= NewLabel("lblSellMarket", "MARKET", columnX[4], 0, columnX[5] - columnX[4], Color.Gainsboro);
			lblSellQtyMarket	= NewLabel("lblSellQtyMarket", string.Empty, columnX[5], 0, columnX[6] - columnX[5], Color.AntiqueWhite);
			lblSellCancelMarket	= NewLabel("lblSellCancelMarket", string.Empty, columnX[6], 0, columnX[7] - columnX[6], Color.AntiqueWhite);
			// The second quick line splits each side differently from the rows: ASK spans 0 to 76
			// and BID 76 to 152, while on the sell side BID spans 256 to 332 and ASK 332 to 408.
			lblBuyAsk			= NewLabel("lblBuyAsk", "ASK", columnX[0], 0, 76, Color.Gainsboro);
			lblBuyBid			= NewLabel("lblBuyBid", "BID", 76, 0, columnX[3] - 76, Color.Gainsboro);
			lblAddTarget		= NewLabel("lblAddTarget", "+", columnX[3], 0, 52, Color.AntiqueWhite);
			lblRemoveTarget		= NewLabel("lblRemoveTarget", "-", columnX[3] + 52, 0, 52, Color.AntiqueWhite);
			lblSellBid			= NewLabel("lblSellBid", "BID", columnX[4], 0, 76, Color.Gainsboro);
			lblSellAsk			= NewLabel("lblSellAsk", "ASK", columnX[4] + 76, 0, columnX[7] - columnX[4] - 76, Color.Gainsboro);
			Name				= "PriceLadderRows";
			ResumeLayout(false);
			Arrange();
		}

		/// <summary>
		/// Places the quick buttons below the price rows and sizes the control to fit.
		/// </summary>
		private void Arrange()
		{
			// With 10 rows the first quick line sits at 40 + 10 × 16 = 200 and the second at 220;
			// the control is then 240 high, or 220 when the second line is hidden.
			int y = 2 * headerHeight + displayRows.Length * rowHeight;
			foreach (Label label in new Label[] { lblBuyCancelMarket, lblBuyQtyMarket, lblBuyMarket, lblClose, lblReverse, lblSellMarket, lblSellQtyMarket, lblSellCancelMarket })
				label.Top = y;
			y += headerHeight;
			foreach (Label label in new Label[] { lblBuyAsk, lblBuyBid, lblAddTarget, lblRemoveTarget, lblSellBid, lblSellAsk })
			{
				label.Top		= y;
				label.Visible	= showQuickButtons;
			}
			Size = new Size(columnX[7], y + (showQuickButtons ? headerHeight : 0));
		}

		private Label NewLabel(string name, string text, int x, int y, int width, Color backColor)
		{
			Label label			= new Label();
			label.BackColor		= backColor;
			label.BorderStyle	= BorderStyle.FixedSingle;
			label.Location		= new Point(x, y);
			label.Name			= name;
			// Height follows the top given here: cells made at y >= 40 are price rows and get 16,
			// while header and quick-button cells, made at y 0 or 20, get 20 and keep it after
			// Arrange moves them.
			label.Size			= new Size(width, y >= 2 * headerHeight ? rowHeight : headerHeight);
			label.Text			= text;
			label.TextAlign		= ContentAlignment.MiddleCenter;
			Controls.Add(label);
			return label;
		}

		/// <summary>
		/// Builds the given number of price rows (at least one); the control's size changes with
		/// them, which lets the price ladder set the new rows up.
		/// </summary>
		internal void SetDisplayRows(int count)
		{
			// A zero or negative count still builds one row; asking for the count already shown
			// returns at once, keeping the existing rows and their PriceLadderRow objects.
			count = Math.Max(1, count);
			if (count == displayRows.Length)
				return;

			SuspendLayout();
			foreach (PriceLadderRow displayRow in displayRows)
				foreach (Label label in displayRow.Row.Labels)
				{
					// Each old cell is taken out of Controls before it is disposed; the old
					// PriceLadderRow objects are dropped along with the array.
					Controls.Remove(label);
					label.Dispose();
				}

			displayRows = new PriceLadderRow[count];
			for (int i = 0; i < count; i++)
			{
				// Row i's top is 40 + 16 i, directly under the column-title line.
				int y					= 2 * headerHeight + i * rowHeight;
				Row row					= new Row();
				row.BuyCancelLabel		= NewLabel("lblBuyCancel" + i, string.Empty, columnX[0], y, columnX[1] - columnX[0], Color.Gainsboro);
				row.BuyQuantityLabel	= NewLabel("lblBuyQty" + i, string.Empty, columnX[1], y, columnX[2] - columnX[1], Color.Gainsboro);
				row.BuyLabel			= NewLabel("lblBuy" + i, string.Empty, columnX[2], y, columnX[3] - columnX[2], Color.Gainsboro);
				row.PriceLabel			= NewLabel("lblPrice" + i, string.Empty, columnX[3], y, columnX[4] - columnX[3], Color.White);
				row.SellLabel			= NewLabel("lblSell" + i, string.Empty, columnX[4], y, columnX[5] - columnX[4], Color.Gainsboro);
				row.SellQuantityLabel	= NewLabel("lblSellQty" + i, string.Empty, columnX[5], y, columnX[6] - columnX[5], Color.Gainsboro);
				row.SellCancelLabel		= NewLabel("lblSellCancel" + i, string.Empty, columnX[6], y, columnX[7] - columnX[6], Color.Gainsboro);
				displayRows[i]			= new PriceLadderRow(row);
			}
			// Arrange runs before layout resumes, so the moved quick buttons and the new size are
			// laid out in the same pass as the new rows.
			Arrange();
			ResumeLayout(true);
		}

		/// <summary>
		/// Shows the second line of quick buttons (bid/ask, add/remove target).
		/// </summary>
		internal bool ShowQuickButtons
		{
			get { return showQuickButtons; }
			set
			{
				showQuickButtons = value;
				Arrange();
			}
		}
	}
}
