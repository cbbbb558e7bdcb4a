using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Small in-place editor that the SuperDOM and the chart trader show over an order's
	/// quantity: a quantity box and an OK button (left of the box, or right of it with
	/// ReverseLayout). Enter or OK hides it with Ok set; Escape, leaving it or Abort hides it with
	/// Ok cleared. The owner reads Quantity when VisibleChanged reports it hidden. With
	/// LimitOffset the box holds a stop limit's offset in ticks instead of a quantity.
	/// </summary>
	public class QuantitySelector : UserControl
	{
		private System.ComponentModel.Container	components		= null;
		private Button							btnOk;
		private bool							limitOffset;
		private QuantityUpDown					nudQuantity;
		private bool							ok;
		private bool							reverseLayout;

		public QuantitySelector()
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
			this.nudQuantity	= new QuantityUpDown();
			this.btnOk			= new Button();
			((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).BeginInit();
			this.SuspendLayout();
			// 
			// nudQuantity
			// 
			this.nudQuantity.Maximum	= 100000000;
			this.nudQuantity.Minimum	= 1;
			this.nudQuantity.Name		= "nudQuantity";
			this.nudQuantity.TabIndex	= 0;
			this.nudQuantity.Value		= 1;
			this.nudQuantity.KeyDown	+= new KeyEventHandler(OnQuantityKeyDown);
			this.nudQuantity.Leave		+= new EventHandler(OnQuantityLeave);
			// 
			// btnOk
			// 
			this.btnOk.Name				= "btnOk";
			this.btnOk.TabIndex			= 1;
			this.btnOk.Text				= "OK";
			this.btnOk.Click			+= new EventHandler(OnOkClick);
			// 
			// QuantitySelector
			// 
			this.Controls.Add(this.nudQuantity);
			this.Controls.Add(this.btnOk);
			this.Name					= "QuantitySelector";
			this.Size					= new Size(115, 24);
			((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).EndInit();
			this.ResumeLayout(false);
			ArrangeControls();
		}

		/// <summary>
		/// The quantity box's step.
		/// </summary>
		public int Increment
		{
			get { return (int) nudQuantity.Increment; }
		}

		/// <summary>
		/// True when the box holds a stop limit order's limit offset in ticks (from 0, step 1).
		/// </summary>
		public bool LimitOffset
		{
			get { return limitOffset; }
			set
			{
				limitOffset = value;
				if (limitOffset)
				{
					nudQuantity.Minimum		= 0;
					nudQuantity.Increment	= 1;
					nudQuantity.Value		= 0;
				}
				else
					nudQuantity.Minimum		= 1;
			}
		}

		/// <summary>
		/// True when the selector was closed by OK or Enter.
		/// </summary>
		public bool Ok
		{
			get { return ok; }
		}

		public int Quantity
		{
			get { return (int) nudQuantity.Value; }
			set { nudQuantity.Value = Math.Min(nudQuantity.Maximum, Math.Max(nudQuantity.Minimum, value)); }
		}

		/// <summary>
		/// Puts the OK button right of the quantity box (for the sell side) instead of left of it.
		/// </summary>
		public bool ReverseLayout
		{
			get { return reverseLayout; }
			set { reverseLayout = value; ArrangeControls(); }
		}

		/// <summary>
		/// Closes the selector without taking its value.
		/// </summary>
		public void Abort()
		{
			ok		= false;
			Visible	= false;
		}

		public void SetInstrumentProvider(Instrument instrument, ConnectOptions options)
		{
			nudQuantity.SetInstrumentProvider(instrument, options);
		}

		private void ArrangeControls()
		{
			int buttonWidth			= Math.Min(36, Width / 3);
			btnOk.Size				= new Size(buttonWidth, Height);
			nudQuantity.Width		= Width - buttonWidth;
			btnOk.Location			= new Point(reverseLayout ? Width - buttonWidth : 0, 0);
			nudQuantity.Location	= new Point(reverseLayout ? 0 : buttonWidth, 0);
		}

		private void Close(bool ok)
		{
			this.ok = ok;
			Visible = false;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			ArrangeControls();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				ok = false;
				BringToFront();
				nudQuantity.Focus();
				nudQuantity.Select(0, nudQuantity.Text.Length);
			}
			base.OnVisibleChanged(e);
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			// What was typed and not yet taken into the box's value counts.
			try { nudQuantity.Value = Math.Min(nudQuantity.Maximum, Math.Max(nudQuantity.Minimum, Globals.ToQuantity(nudQuantity.Text))); }
			catch (FormatException) {}
			Close(true);
		}

		private void OnQuantityKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				e.Handled = true;
				OnOkClick(sender, e);
			}
			else if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				Close(false);
			}
		}

		private void OnQuantityLeave(object sender, EventArgs e)
		{
			// Mono leaves the box for a click on OK before the button has the focus (it is the
			// active control already), which would close it unsent.
			if (Visible && !btnOk.Focused && ActiveControl != btnOk)
				Close(false);
		}
	}
}
