/*
 * Converts an indicator's panel number to dropdown text and back, using the panels and indicators
 * of the current chart control. The value -1 reads as "Same as input series". Any number at or
 * beyond the highest used panel plus two reads as "New panel". GetStandardValues builds the list
 * of numbers and ConvertTo labels each one. ConvertFrom turns the picked text back into a number
 * and works out the new-panel number again at that moment.
 */
namespace VeltaLia.Indicator
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Globalization;
	using System.Xml.Serialization;
	using VeltaLia.Gui.Design;	// currentChartControl
	using VeltaLia.Gui.Chart;

	class PanelConverter : TypeConverter 
	{
		// ---------------- Constants --------------------------
		internal const string NewPanelTxt 	= "New panel";
		private const string sameAsInputSeriesTxt = "Same as input series";
		//-----------------------------------------------------
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType == typeof(int))
				return true;
			return base.CanConvertTo(context, destType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				// The highest used panel is the larger of the last panel holding bars and the
				// highest Panel value of any indicator.
				int maxPanelWithData = 0;
				int maxPanelWithIndicator = 0;

				// find max panels with an input bars series
				for (int panelIdx = 0; panelIdx < ListEditorControl.currentChartControl.Panels.Length; panelIdx++)
					if (ListEditorControl.currentChartControl.Panels[panelIdx].barsArray.Length > 0)
						maxPanelWithData = panelIdx;
				
				// find max panel with indicator
				foreach (IndicatorBase indicator in ListEditorControl.currentChartControl.Indicators)
					if (indicator.Panel > maxPanelWithIndicator)
						maxPanelWithIndicator = indicator.Panel;

				// A new panel is numbered two past the highest used one; e.g. bars in panel 0 and
				// an indicator in panel 2 give 4.
				if ((string) value == NewPanelTxt)
					return Math.Max(maxPanelWithData, maxPanelWithIndicator) + 2;
				else if ((string) value == sameAsInputSeriesTxt)
					return -1;
				// Any other text must be a number, as the list only offers numbers; otherwise
				// Convert.ToInt32 throws.
				return Convert.ToInt32(value);
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (value is int)
			{
				int maxPanelWithData = 0;
				int maxPanelWithIndicator = 0;

				// find max panels with an input bars series
				for (int panelIdx = 0; panelIdx < ListEditorControl.currentChartControl.Panels.Length; panelIdx++)
					if (ListEditorControl.currentChartControl.Panels[panelIdx].barsArray.Length > 0)
						maxPanelWithIndicator = panelIdx;
				
				// find max panel with indicator
				foreach (IndicatorBase indicator in ListEditorControl.currentChartControl.Indicators)
					if (indicator.Panel > maxPanelWithData)
						maxPanelWithData = indicator.Panel;

				// The test uses >=, so any number beyond the current new-panel value also reads as
				// New panel.
				if ((int) value >= Math.Max(maxPanelWithIndicator, maxPanelWithData) + 2)
					return NewPanelTxt;
				else if ((int) value == -1)
					return sameAsInputSeriesTxt;
				// Other panel numbers show as plain digits.
				return Convert.ToString((int) value);
			}
			return base.ConvertTo(context, culture, value, destType);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// No context or a chart without panels yields no list.
			if (context == null)
				return null;
			if (ListEditorControl.currentChartControl.Panels.Length == 0)
				return null;
			
			ChartControl chart = ListEditorControl.currentChartControl;
			// The grid row is taken to be the indicator itself; the cast throws for any other
			// instance.
			IndicatorBase indBase = (IndicatorBase) context.Instance;

			bool isNotEmpty = true;

			// if indBase is the first panel, and the first panel is empty
			if( (chart.GetPanelIdx(indBase) == 0 && chart.Panels[0].barsArray.Length == 0) ||
					(chart.GetPanelIdx(indBase) > 0 && 
					 chart.Panels.Length > chart.GetPanelIdx(indBase) && 
					 chart.Panels[chart.GetPanelIdx(indBase)].indicators.Length == 1 && 
					 chart.Panels[chart.GetPanelIdx(indBase)].barsArray.Length == 0)
				)
				isNotEmpty = false;

			int maxPanelWithData = 0;
			// find max panels with an input bars series
			for (int panelIdx = 0; panelIdx < chart.Panels.Length; panelIdx++)
				if (chart.Panels[panelIdx].barsArray.Length > 0)
					maxPanelWithData = panelIdx;
			// Here indicator panels come from the chart's panel lookup rather than from each
			// indicator's Panel property.
			int maxPanelWithIndicator = 0;
			// find max panel with indicator
			foreach (IndicatorBase indicator in ListEditorControl.currentChartControl.Indicators)
				if (chart.GetPanelIdx(indicator) > maxPanelWithIndicator)
					maxPanelWithIndicator = chart.GetPanelIdx(indicator);

			ArrayList newPanel = new ArrayList();
			
			// new panel
			if (isNotEmpty)
				newPanel.Add(Math.Max(maxPanelWithData, maxPanelWithIndicator) + 2);
			// same panel as input series
			newPanel.Add(-1);
			// all other panels up to max newChartPanel
			for(int i = 1; i <= Math.Max(maxPanelWithData, maxPanelWithIndicator) + 1; i++)
				newPanel.Add(i);

			return new StandardValuesCollection(newPanel);
		}
		
		/// <summary>
		/// The dropdown will not allow custom string entries and only show items provided in the list.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}
		
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			// Tells the grid to build its dropdown from GetStandardValues.
			return true;
		}
	}
}
