/*
 * Shows the chart's bars series and the price types, and turns the choice into a DataSeriesHelper
 * for an indicator input. BarsArray and Input must be set before the dialog is shown, because the
 * Load handler fills the series list from them and preselects the current input. SelectedInput is
 * read after the dialog closes.
 */
namespace VeltaLia.Indicator
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using VeltaLia.Data;

	/// <summary>
	/// IndicatorInputEditor: chooses an indicator's input among the chart's bars series and the
	/// price type taken from them.
	/// </summary>
	internal class InputSelector : Form
	{
		/// <summary>
		/// Empty by default, so the Load handler and SelectedInput work even when no series is
		/// given.
		/// </summary>
		private Bars[]		barsArray			= new Bars[0];
		private ComboBox	cboPriceType;
		private ComboBox	cboSeries;
		private object		input;

		internal InputSelector()
		{
			cboSeries					= new ComboBox();
			cboSeries.DropDownStyle		= ComboBoxStyle.DropDownList;
			cboSeries.Location			= new Point(10, 10);
			cboSeries.Width				= 260;
			cboPriceType				= new ComboBox();
			cboPriceType.DropDownStyle	= ComboBoxStyle.DropDownList;
			cboPriceType.Location		= new Point(10, 40);
			cboPriceType.Width			= 260;
			// Every PriceType except Unknown can be chosen.
			foreach (PriceType priceType in Enum.GetValues(typeof(PriceType)))
				if (priceType != PriceType.Unknown)
					cboPriceType.Items.Add(priceType);

			Button btnOk				= new Button();
			btnOk.DialogResult			= DialogResult.OK;
			btnOk.Location				= new Point(10, 74);
			btnOk.Text					= "OK";
			Button btnCancel			= new Button();
			btnCancel.DialogResult		= DialogResult.Cancel;
			btnCancel.Location			= new Point(100, 74);
			btnCancel.Text				= "Cancel";

			ClientSize					= new Size(280, 110);
			Controls.AddRange(new Control[] { cboSeries, cboPriceType, btnOk, btnCancel });
			AcceptButton				= btnOk;
			CancelButton				= btnCancel;
			FormBorderStyle				= FormBorderStyle.FixedDialog;
			MaximizeBox					= MinimizeBox = false;
			StartPosition				= FormStartPosition.CenterParent;
			Text						= "Input Series";
			Load						+= new EventHandler(OnLoad);
		}

		internal Bars[] BarsArray
		{
			get { return barsArray; }
			set { barsArray = value; }
		}

		/// <summary>The current input; selected when the dialog opens</summary>
		internal object Input
		{
			get { return input; }
			set { input = value; }
		}

		private void OnLoad(object sender, EventArgs e)
		{
			DataSeriesHelper helper = input as DataSeriesHelper;
			foreach (Bars bars in barsArray)
			{
				cboSeries.Items.Add(bars);
				// Matched by reference against the current input's bars; if several match, the
				// last one stays selected.
				if (helper != null && helper.DataSeries == bars)
					cboSeries.SelectedItem = bars;
			}
			if (cboSeries.SelectedIndex < 0 && cboSeries.Items.Count > 0)
				cboSeries.SelectedIndex = 0;
			// Close is preselected when the current input is not a DataSeriesHelper.
			cboPriceType.SelectedItem = helper != null ? helper.PriceType : PriceType.Close;
		}

		/// <summary>The input chosen: the selected bars with the selected price type</summary>
		internal object SelectedInput
		{
			get
			{
				// With no series to choose from, the current input is returned unchanged.
				if (cboSeries.SelectedItem == null)
					return input;
				// A new helper is built on each read, and a missing price type counts as Close.
				return new DataSeriesHelper((Bars) cboSeries.SelectedItem, cboPriceType.SelectedItem == null ? PriceType.Close : (PriceType) cboPriceType.SelectedItem);
			}
		}
	}
}
