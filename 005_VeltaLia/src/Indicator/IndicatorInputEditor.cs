/*
 * Lets a property grid edit an indicator's input through a modal InputSelector dialog. EditValue
 * finds the indicator behind the grid row and fills the dialog with the Bars of every panel on the
 * current chart control. It also hands the dialog a new helper built from the current input. On OK
 * it moves the indicator's period and instrument to match the chosen input and returns that input.
 */
namespace VeltaLia.Indicator
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Drawing.Design;
  using System.Windows.Forms;
  using VeltaLia.Data;

  class IndicatorInputEditor : UITypeEditor
  {
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    { 
      // Modal makes the grid offer a button that opens EditValue, rather than a dropdown list.
      return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // determine where the indicator is hosted
      IndicatorBase indicatorBase = null;
      // The grid row may be the indicator itself, a selector item wrapping it, or a market
      // analyzer column holding it; any other instance leaves indicatorBase null and trips the
      // assertion.
      if (context.Instance is IndicatorBase)
        indicatorBase = context.Instance as IndicatorBase;
      else if (context.Instance is IndicatorSelectorItem)
        indicatorBase = (context.Instance as IndicatorSelectorItem).Indicator;
      else if (context.Instance is VeltaLia.MarketAnalyzer.IndicatorColumn)
        indicatorBase = (context.Instance as VeltaLia.MarketAnalyzer.IndicatorColumn).Indicator;
      Trace.Assert(indicatorBase != null);
      InputSelector inputSelector = new InputSelector();
			// Without a current chart control the dialog gets no bars list and keeps its default
			// TopMost setting.
			if (VeltaLia.Gui.Design.ListEditorControl.currentChartControl != null) 
			{
				System.Collections.ArrayList barsArray = new System.Collections.ArrayList();
        foreach (VeltaLia.Gui.Chart.ChartPanel panel in VeltaLia.Gui.Design.ListEditorControl.currentChartControl.Panels)
          foreach (VeltaLia.Data.Bars bars in panel.barsArray)
          	 barsArray.Add(bars);

        // Bars from all panels are flattened into one array in panel order.
        inputSelector.BarsArray = (Bars[]) barsArray.ToArray(typeof(Bars));
				if (VeltaLia.Gui.Design.ListEditorControl.currentChartControl.AlwaysOnTop)
					inputSelector.TopMost = true;
			}
      // The dialog gets a new helper over the same series and price type, not the indicator's own
      // input object; both casts expect the input to be a DataSeriesHelper.
      inputSelector.Input = new DataSeriesHelper(((indicatorBase.Input) as DataSeriesHelper).DataSeries, ((indicatorBase.Input) as DataSeriesHelper).PriceType);
      if (inputSelector.ShowDialog() == DialogResult.OK)
      {
          // A Bars input passes its own period and instrument, while an indicator input passes its
          // first ones, so the edited indicator follows the chosen data source.
          if (inputSelector.SelectedInput is DataSeriesHelper && (inputSelector.SelectedInput as DataSeriesHelper).DataSeries is Bars)
            indicatorBase.SetBarsPeriodInstrument(((inputSelector.SelectedInput as DataSeriesHelper).DataSeries as Bars).Period, ((inputSelector.SelectedInput as DataSeriesHelper).DataSeries as Bars).Instrument);
          else if (inputSelector.SelectedInput is IndicatorBase)
            indicatorBase.SetBarsPeriodInstrument((inputSelector.SelectedInput as IndicatorBase).BarsPeriods[0], (inputSelector.SelectedInput as IndicatorBase).Instruments[0]);
        return inputSelector.SelectedInput;
      }
      // Cancelling hands back the original value, so the property stays as it was.
      return value;
    }
  }
}
