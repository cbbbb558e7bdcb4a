/*
 * A fixed modal dialog presents one order as text and returns Yes or No from ShowDialog; Enter
 * chooses Yes and Esc chooses No through AcceptButton and CancelButton. SetOrderInfo fills the
 * label, which is blank until it is called.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Asks the user to confirm an order before it is submitted (when Order.ConfirmOrderPlacement
	/// is on): ShowDialog returns DialogResult.Yes to submit, DialogResult.No to drop it.
	/// </summary>
	public class ConfirmOrderSubmission : Form
	{
		private System.ComponentModel.Container	components	= null;
		private Button							btnNo;
		private Button							btnYes;
		private Label							lblOrder;

		public ConfirmOrderSubmission()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblOrder	= new Label();
			this.btnYes		= new Button();
			this.btnNo		= new Button();
			this.SuspendLayout();
			// 
			// lblOrder
			// 
			this.lblOrder.Location	= new Point(12, 12);
			this.lblOrder.Name		= "lblOrder";
			this.lblOrder.Size		= new Size(296, 64);
			this.lblOrder.TabIndex	= 0;
			this.lblOrder.TextAlign	= ContentAlignment.MiddleCenter;
			// 
			// btnYes
			// 
			this.btnYes.DialogResult	= DialogResult.Yes;
			this.btnYes.Location		= new Point(72, 84);
			this.btnYes.Name			= "btnYes";
			this.btnYes.Size			= new Size(80, 24);
			this.btnYes.TabIndex		= 1;
			this.btnYes.Text			= "&Yes";
			// 
			// btnNo
			// 
			this.btnNo.DialogResult		= DialogResult.No;
			this.btnNo.Location			= new Point(168, 84);
			this.btnNo.Name				= "btnNo";
			this.btnNo.Size				= new Size(80, 24);
			this.btnNo.TabIndex			= 2;
			this.btnNo.Text				= "&No";
			// 
			// ConfirmOrderSubmission
			// 
			this.AcceptButton		= this.btnYes;
			this.CancelButton		= this.btnNo;
			this.ClientSize			= new Size(320, 120);
			this.Controls.Add(this.lblOrder);
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.btnNo);
			this.FormBorderStyle	= FormBorderStyle.FixedDialog;
			this.MaximizeBox		= false;
			this.MinimizeBox		= false;
			this.Name				= "ConfirmOrderSubmission";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterParent;
			this.Text				= "Confirm Order";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Shows the order to confirm, e.g. "Buy 2 ES 12-26 Limit @ 1234.50 ?". Prices are shown
		/// for the order types that use them.
		/// </summary>
		public void SetOrderInfo(Instrument instrument, int quantity, OrderAction action, OrderType orderType, double limitPrice, double stopPrice)
		{
			string text = action.ToString() + " " + Globals.FormatQuantity(quantity, false) + " " + instrument.FullName + " " + orderType.ToString();
			// Limit and StopLimit add the limit price, Stop and StopLimit add the stop price; a
			// StopLimit runs both branches and reads e.g. "... StopLimit @ 1234.50 stop 1233.00",
			// a Stop reads "... Stop @ 1233.00", and any other order type shows no price.
			if (orderType == OrderType.Limit || orderType == OrderType.StopLimit)
				text += " @ " + instrument.MasterInstrument.FormatPrice(limitPrice);
			if (orderType == OrderType.Stop || orderType == OrderType.StopLimit)
				text += (orderType == OrderType.StopLimit ? " stop " : " @ ") + instrument.MasterInstrument.FormatPrice(stopPrice);
			lblOrder.Text = "Submit order?\r\n\r\n" + text;
		}
	}
}
