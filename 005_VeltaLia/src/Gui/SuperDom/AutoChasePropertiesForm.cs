/*
 * Dialog for an order's AutoChase settings. Its callers read the chase limit and the two radio
 * buttons directly. Setting CalculationMode or Instrument reformats the limit box to suit the
 * unit: whole ticks, hundredths of a percent, or price steps of the instrument's tick size.
 * Instrument reapplies the current mode, so the two can be set in either order.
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
	/// Dialog for an order's AutoChase: the chase limit (in the strategy's calculation mode) and
	/// whether the order is chased always or only once its price was touched.
	/// </summary>
	public class AutoChasePropertiesForm : Form
	{
		private Button				btnCancel;
		private Button				btnOk;
		private CalculationMode		calculationMode		= CalculationMode.Ticks;
		private Instrument			instrument;
		private Label				lblChaseLimit;
		internal NumericUpDown		nudChaseLimit;
		internal RadioButton		rdbChase;
		internal RadioButton		rdbChaseIfTouched;

		public AutoChasePropertiesForm()
		{
			InitializeComponent();
			// Reapplying the default Ticks mode sets the limit box to whole numbers and puts the
			// unit into the label.
			CalculationMode = calculationMode;
		}

		private void InitializeComponent()
		{
			btnCancel					= new Button();
			btnOk						= new Button();
			lblChaseLimit				= new Label();
			nudChaseLimit				= new NumericUpDown();
			rdbChase					= new RadioButton();
			rdbChaseIfTouched			= new RadioButton();
			((System.ComponentModel.ISupportInitialize) nudChaseLimit).BeginInit();
			SuspendLayout();
			lblChaseLimit.Location		= new Point(12, 14);
			lblChaseLimit.Size			= new Size(80, 20);
			lblChaseLimit.Text			= "Chase limit";
			nudChaseLimit.Location		= new Point(100, 12);
			nudChaseLimit.Maximum		= 100000;
			nudChaseLimit.Name			= "nudChaseLimit";
			nudChaseLimit.Size			= new Size(100, 20);
			rdbChase.Checked			= true;
			rdbChase.Location			= new Point(12, 42);
			rdbChase.Name				= "rdbChase";
			rdbChase.Size				= new Size(190, 20);
			rdbChase.Text				= "Chase";
			rdbChaseIfTouched.Location	= new Point(12, 66);
			rdbChaseIfTouched.Name		= "rdbChaseIfTouched";
			rdbChaseIfTouched.Size		= new Size(190, 20);
			rdbChaseIfTouched.Text		= "Chase if touched";
			btnOk.DialogResult			= DialogResult.OK;
			btnOk.Location				= new Point(44, 98);
			btnOk.Text					= "OK";
			btnCancel.DialogResult		= DialogResult.Cancel;
			btnCancel.Location			= new Point(126, 98);
			btnCancel.Text				= "Cancel";
			AcceptButton				= btnOk;
			CancelButton				= btnCancel;
			ClientSize					= new Size(212, 132);
			Controls.AddRange(new Control[] { lblChaseLimit, nudChaseLimit, rdbChase, rdbChaseIfTouched, btnOk, btnCancel });
			FormBorderStyle				= FormBorderStyle.FixedDialog;
			MaximizeBox					= false;
			MinimizeBox					= false;
			Name						= "AutoChasePropertiesForm";
			ShowInTaskbar				= false;
			StartPosition				= FormStartPosition.CenterParent;
			Text						= "Auto Chase";
			((System.ComponentModel.ISupportInitialize) nudChaseLimit).EndInit();
			ResumeLayout(false);
		}

		/// <summary>
		/// Unit of the chase limit: ticks, a price distance (in the instrument's tick size) or percent.
		/// </summary>
		public CalculationMode CalculationMode
		{
			get { return calculationMode; }
			set
			{
				calculationMode = value;
				// Price steps need an instrument. Without one, Price falls through to the
				// whole-number settings.
				if (value == CalculationMode.Price && instrument != null)
				{
					double tickSize				= instrument.MasterInstrument.TickSize;
					// For a tick size of 0.01, -Log10 is 2 and 2 decimal places are shown. The
					// 1e-9 stops floating error from pushing an exact power of ten up one place. A
					// tick size of 1 gives 0 decimals.
					nudChaseLimit.DecimalPlaces	= Math.Max(0, (int) Math.Ceiling(-Math.Log10(tickSize) - 1e-9));
					nudChaseLimit.Increment		= (decimal) tickSize;
				}
				else
				{
					nudChaseLimit.DecimalPlaces	= value == CalculationMode.Percent ? 2 : 0;
					nudChaseLimit.Increment		= value == CalculationMode.Percent ? 0.01m : 1;
				}
				lblChaseLimit.Text = "Chase limit (" + value + ")";
			}
		}

		/// <summary>
		/// Instrument whose tick size a price limit is given in.
		/// </summary>
		public Instrument Instrument
		{
			get { return instrument; }
			set
			{
				instrument		= value;
				// Reapplying the mode updates the decimals and increment for the new instrument's
				// tick size.
				CalculationMode	= calculationMode;
			}
		}
	}
}
