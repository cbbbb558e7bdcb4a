/*
 * Type converters and editors that decide what a property grid shows for chart bars data, the
 * chart control, horizontal lines and plots, and that paint small previews for lines and plots.
 * Each GetProperties override filters the base descriptors, wraps the kept ones in
 * DynamicPropertyDescriptor and may mark them read-only. Nested objects (chart style, period, pen)
 * are flattened into the parent's list through a GetTrueObjectDelegate that maps the parent to the
 * nested object. Visibility depends on static state in ChartBars, ChartProperties and Globals, so
 * that state must be set before the grid asks for properties.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using License = VeltaLia.Cbi.License;
using DisplayNameAttribute = VeltaLia.Gui.Design.DisplayNameAttribute;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Builds the property list for a BarsData. It may replace the BarsData's ChartStyle while
	/// doing so, so asking for properties can change the object.
	/// </summary>
	class BarsDataConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// Passed as GetTrueObjectDelegate so that the flattened chart style and period descriptors
		/// resolve against the nested object rather than the BarsData itself.
		/// </summary>
		internal object GetChartStyle(object component) { return ((BarsData)component).ChartStyle; }
		internal object GetPeriod(object component) { return ((BarsData)component).Period; }	
		
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			BarsData	barsData			= (BarsData) component;
			// Only these styles are valid for the current period's bars type; the first entry is
			// the fallback used below.
			ChartStyleType[] chartTypes = BarsType.GetInstance(barsData.Period).ChartStyleTypesSupported;
			
			PropertyDescriptorCollection	propertyDescriptorCollection	= new PropertyDescriptorCollection(null);
			
			// switch the chartstyle to a valid chart style if the selected one isn't supported
			if (Array.IndexOf(chartTypes, barsData.ChartStyle.ChartStyleType) < 0 && chartTypes.Length > 0)
			{
				// The fresh clone would carry its own bar width, so the user's width is saved and
				// restored across the swap. An empty supported list skips the swap entirely.
				double tempBarWidth = barsData.ChartStyle.BarWidth;
				barsData.ChartStyle = (ChartStyle) ChartStyle.GetInstance(chartTypes[0]).Clone();
				barsData.ChartStyle.BarWidth= tempBarWidth;
			} 

			foreach (PropertyDescriptor descriptor1 in base.GetProperties(context, component, attrs))
			{
				// Only the range field that matches RangeType is shown: DaysBack for Days,
				// BarsBack for Bars, From for CustomRange.
				if (descriptor1.Name == "DaysBack" && barsData.RangeType != RangeType.Days) continue;
				
				if (descriptor1.Name == "BarsBack" && barsData.RangeType != RangeType.Bars) continue;
				
				if (descriptor1.Name == "From" && barsData.RangeType != RangeType.CustomRange) continue;
				
				if (descriptor1.Name == "ChartStyleType")
				{
					DynamicPropertyDescriptor chartStylePropDescriptor = new DynamicPropertyDescriptor(descriptor1);	
					// With zero or one supported style there is nothing to choose, so the style
					// type is locked.
					chartStylePropDescriptor.SetReadOnly(chartTypes.Length <= 1);
					propertyDescriptorCollection.Add(chartStylePropDescriptor);
				}
				else if(descriptor1.Name == "ChartStyle")
				{
					// The chart style's own descriptors are added directly to this list instead of
					// as an expandable child. Their attributes are copied so category and display
					// name survive the wrapping.
					foreach (PropertyDescriptor descriptor2 in ChartStyle.GetInstance(((BarsData) component).ChartStyle.ChartStyleType).GetProperties(descriptor1, ((BarsData) component).ChartStyle, attrs))
					{
						Attribute[] attribs = new Attribute[descriptor2.Attributes.Count];
						descriptor2.Attributes.CopyTo(attribs,0);		
						
						DynamicPropertyDescriptor	dynamicPropertyDescriptor	= new DynamicPropertyDescriptor(descriptor2, new GetTrueObjectDelegate(GetChartStyle),attribs);
						// The same lock is applied when the chart style itself exposes
						// ChartStyleType.
						if (dynamicPropertyDescriptor.Name == "ChartStyleType") 
							dynamicPropertyDescriptor.SetReadOnly(chartTypes.Length <= 1);
						
						propertyDescriptorCollection.Add(dynamicPropertyDescriptor);
					}
				}
				else if (descriptor1.Name == "Period")
				{
					foreach (PropertyDescriptor descriptor3 in BarsType.GetInstance(((BarsData) component).Period).GetProperties(descriptor1, ((BarsData) component).Period, attrs))
					{
						// One extra slot is reserved so a CategoryAttribute can be appended last,
						// grouping every period property under one category.
						Attribute[] attribs = new Attribute[descriptor3.Attributes.Count + 1];
						descriptor3.Attributes.CopyTo(attribs,0);
						
						attribs[attribs.Length - 1] = new CategoryAttribute("\r\rPeriod");
						propertyDescriptorCollection.Add(new DynamicPropertyDescriptor(descriptor3, new GetTrueObjectDelegate(GetPeriod), attribs));
					}	
				}
				else if (descriptor1.Name == "To")
				{
					DynamicPropertyDescriptor dynPropDescr = new DynamicPropertyDescriptor(descriptor1);
					
					// if replay bars, then disable doing custom range
					dynPropDescr.SetReadOnly(Globals.ReplayConnection != null);
					propertyDescriptorCollection.Add(dynPropDescr);
				}
				else if (descriptor1.Name == "AutoScale" && ChartBars.chartBars != null)
				{
					// AutoScale is locked only while it is on and this series is the last
					// auto-scaled one for its panel and scale justification, so it cannot be
					// switched off there. When ChartBars.chartBars is null, AutoScale falls
					// through to the general branch instead.
					DynamicPropertyDescriptor dynPropDescr = new DynamicPropertyDescriptor(descriptor1);
					
					dynPropDescr.SetReadOnly(barsData.AutoScale && ChartBars.chartBars.IsLastAutoScaleSeries(barsData, barsData.Panel, barsData.ScaleJustification));
					propertyDescriptorCollection.Add(dynPropDescr);
				}
				else
				{
					string category = ((CategoryAttribute) descriptor1.Attributes[typeof(CategoryAttribute)]).Category;
					// Any other property lacking a Category or DisplayName attribute is left out
					// of the grid.
					if ((descriptor1.Attributes[typeof(CategoryAttribute)] == null) || (descriptor1.Attributes[typeof(DisplayNameAttribute)] == null)) continue;
					propertyDescriptorCollection.Add(new DynamicPropertyDescriptor(descriptor1));
				}
			}
			return propertyDescriptorCollection;
		}
	}
	/// <summary>
	/// Maps panel numbers to their grid text and back, where 0 stands for "New panel".
	/// </summary>
	class BarsPanelConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{									
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType == typeof(int))
			{				
				return true;
			}
			return base.CanConvertTo(context, destType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string)
			{
				// The "New panel" text maps back to 0. Other text goes through Convert.ToInt32,
				// which throws on non-numeric input.
				if ((string) value == "New panel")
					return 0;
				
				return Convert.ToInt32(value);
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			if (value is int)
			{
				if ((int) value == 0)
				{
					// Panel 0 is shown as "1" when there is no current chart control and either no
					// bars exist yet or the instance is the first bars data. GetStandardValues
					// never offers 0 to the first series.
					if ((ChartBars.currentChartControl == null && (
						(ChartBars.chartBars != null && ChartBars.chartBars.BarsDatas.Length == 0) || (context != null && ChartBars.chartBars != null && context.Instance as BarsData == ChartBars.chartBars.BarsDatas[0]))))
					{
						return Convert.ToString(1);
					}
					else
						return "New panel";
				}
				return Convert.ToString(value);
			}
			return base.ConvertTo(context, culture, value, destType);
		}
		
		/// <summary>
		/// Offers 0 (new panel) plus 1 through one past the highest panel in use. Without a chart
		/// control, a Panel of -1 counts as the next panel after the running maximum. For example,
		/// panels {1, -1, 2} give 1, then 2, then 2. For a second series this yields [0, 1, 2, 3].
		/// </summary>
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (context == null) return null;
			
			ChartControl		chartControl	= ChartBars.currentChartControl;
			BarsData			barsData		= context.Instance as BarsData;
			int					prevPanelIndex	= -1;
			
			if (chartControl != null)
			{
				for (int i = 0; i < chartControl.Panels.Length; i++)
					if (chartControl.Panels[i].barsArray.Length > 0)
						prevPanelIndex = i;

				foreach(VeltaLia.Indicator.IndicatorBase indBase in chartControl.Indicators)
					prevPanelIndex = Math.Max(prevPanelIndex, chartControl.GetPanelIdx(indBase));
			}
			else
			{					
				foreach (BarsData bars in ChartBars.chartBars.BarsDatas)
					prevPanelIndex = Math.Max(prevPanelIndex, bars.Panel == -1 ? prevPanelIndex + 1 : bars.Panel);				
			}
				
			System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
			// New panel is offered only when there are several series and the instance is not the
			// first. This line reads ChartBars.chartBars even when a chart control is present.
			if (ChartBars.chartBars.BarsDatas.Length > 1 && barsData != ChartBars.chartBars.BarsDatas[0])
				arrayList.Add(0);

			for (int i = 1; i <= prevPanelIndex + 1; i++)
				arrayList.Add(i);

			return new StandardValuesCollection(arrayList);
		}
		
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Exclusive means the grid shows a drop-down and takes only the listed values.
			return true;
		}
		
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
	/// <summary>
	/// Filters ChartControl properties by which property page is loaded, by which axes the panel
	/// has, and by each axis's range type.
	/// </summary>
	class ChartControlConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			ChartControl chart = (ChartControl) component;
			
			bool hasLeftYAxis 	= chart.panelHasLeftYAxis;
			bool hasRightYAxis 	= chart.panelHasRightYAxis;
			bool hasOverlayScale = chart.panelHasOverlayScale;
			
			PropertyDescriptorCollection propertyDescriptorCollection = new PropertyDescriptorCollection(null);

			foreach (PropertyDescriptor descriptor in base.GetProperties(context, component, attrs))
			{
				string category = ((CategoryAttribute) descriptor.Attributes[typeof(CategoryAttribute)]).Category;

				// Chart trader is shown but locked when the chart does not support it, or when the
				// license is direct but not direct legacy.
				if (descriptor.Name == "ChartTraderEnabled" && (!chart.ChartTraderSupported || (License.IsDirect && !License.IsDirectLegacy)))
				{
					DynamicPropertyDescriptor od = new DynamicPropertyDescriptor(descriptor);
					od.SetReadOnly(true);
					propertyDescriptorCollection.Add(od);
					continue;
				}

				// The fixed minimum and maximum for an axis are hidden whenever that axis's range
				// type is not Automatic. The same rule is repeated for the overlay and right axes
				// below.
				if (chart.YAxisRangeTypeLeft != YAxisRangeType.Automatic)
				{
					if (descriptor.Name == "FixedPanelMaxLeft" || descriptor.Name == "FixedPanelMinLeft")
					{
						continue;
					}
				}
				
				if (chart.YAxisRangeTypeOverlay != YAxisRangeType.Automatic)
				{
					if (descriptor.Name == "FixedPanelMaxOverlay" || descriptor.Name == "FixedPanelMinOverlay")
						continue;
				}
				
				if (chart.YAxisRangeTypeRight != YAxisRangeType.Automatic)
				{
					if (descriptor.Name == "FixedPanelMaxRight" || descriptor.Name == "FixedPanelMinRight")
						continue;
				}
				
				// The auto-scale options for an axis are hidden when its range type is Fixed.
				if (chart.YAxisRangeTypeLeft == YAxisRangeType.Fixed)
				{
					if (descriptor.Name == "AutoScaleDateRangeTypeLeft" ||
						descriptor.Name == "AutoScaleMarginLowerLeft" ||
						descriptor.Name == "AutoScaleMarginTypeLeft" ||
						descriptor.Name == "AutoScaleMarginUpperLeft")
						continue;
				}
				
				if (chart.YAxisRangeTypeOverlay == YAxisRangeType.Fixed)
				{
					if (descriptor.Name == "AutoScaleDateRangeTypeOver" ||
						descriptor.Name == "AutoScaleMarginLowerOver" ||
						descriptor.Name == "AutoScaleMarginTypeOver" ||
						descriptor.Name == "AutoScaleMarginUpperOver")
						continue;
				}
				
				if (chart.YAxisRangeTypeRight == YAxisRangeType.Fixed)
				{
					if (descriptor.Name == "AutoScaleDateRangeTypeRight" ||
						descriptor.Name == "AutoScaleMarginLowerRight" ||
						descriptor.Name == "AutoScaleMarginTypeRight" ||
						descriptor.Name == "AutoScaleMarginUpperRight")
						continue;
				}

				// On the panel page, scale settings for an axis the panel lacks are dropped,
				// matched by the ending of the category text.
				if (ChartProperties.panelPropertiesLoaded && 
					((!hasLeftYAxis && category.EndsWith("Left scale")) ||
					(!hasOverlayScale && category.EndsWith("Overlay scale")) ||
					(!hasRightYAxis && category.EndsWith("Right scale"))))
					continue;
				
				// Outside the panel page, EquidistantBars is locked once more than one bars series
				// is loaded.
				if (descriptor.Name == "EquidistantBars" && !ChartProperties.panelPropertiesLoaded && chart.barsArrayLength > 1)
				{
					DynamicPropertyDescriptor dpd = new DynamicPropertyDescriptor(descriptor);
					dpd.SetReadOnly(true);
					propertyDescriptorCollection.Add(dpd);
					continue;
				}

				// Leading tabs in the category pick the page: none means the chart page, exactly
				// one means the chart trader page, two means the panel page. For example,
				// "\t\tLeft scale" appears only on the panel page. The tab counts exclude one
				// another, so a property is added at most once even if several flags are set.
				if ((ChartProperties.chartPropertiesLoaded && descriptor.Attributes[typeof(DisplayNameAttribute)] != null && descriptor.Attributes[typeof(CategoryAttribute)] != null  && category[0] != '\t') ||
					(ChartProperties.chartTraderPropertiesLoaded && descriptor.Attributes[typeof(DisplayNameAttribute)] != null && descriptor.Attributes[typeof(CategoryAttribute)] != null && category[0] == '\t' && category.Length > 1 && category[1] != '\t') ||
					(ChartProperties.panelPropertiesLoaded && descriptor.Attributes[typeof(DisplayNameAttribute)] != null && descriptor.Attributes[typeof(CategoryAttribute)] != null && category[0] == '\t' && category.Length > 1 && category[1] == '\t'))
					propertyDescriptorCollection.Add(new DynamicPropertyDescriptor(descriptor));
			}
			return propertyDescriptorCollection;
		}
	}
	/// <summary>
	/// Shows a Line collapsed as its Value, and expanded as Value followed by the pen's properties.
	/// </summary>
	class LineConverter : ExpandableObjectConverter
	{
		
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destType)
		{
			if (destType == typeof(string) && value is Line)
				return ((Line) value).Value.ToString();
			
			return base.ConvertTo(context, culture, value, destType);
		}
		
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			// The PenConverter gets GetPen so its descriptors edit the Line's Pen rather than the
			// Line.
			PenConverter						pc = new PenConverter(new GetTrueObjectDelegate(GetPen));
			PropertyDescriptorCollection		propertyDescriptorCollection = new PropertyDescriptorCollection(null);			

			foreach (PropertyDescriptor descriptor in base.GetProperties(context, component, attrs))
			{
				// Only Value is kept from the Line's own properties, and it is added without
				// wrapping.
				if (descriptor.Name == "Value") propertyDescriptorCollection.Add(descriptor);
			}
			
			foreach (PropertyDescriptor descriptor in pc.GetProperties(context, ((Line) component).Pen, attrs))
			{
				propertyDescriptorCollection.Add(descriptor);
			}			
			
			return propertyDescriptorCollection;
		}
		
		internal object GetPen(object component) { return ((Line) component).Pen; }					
	}
	
	class LineEditor : UITypeEditor
	{
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
            return true;
		}
	
		public override void PaintValue(PaintValueEventArgs e)
		{
			SolidBrush	brush = new System.Drawing.SolidBrush(Color.White);
			e.Graphics.FillRectangle(brush,e.Bounds);
			brush.Dispose();
			
			Pen p = new Pen(((Line) e.Value).Pen.Color,2f);
			// Draws a white cell with a 2px line in the pen colour at Height/2+1. For bounds
			// 20x14, the line lies at y=8.
			e.Graphics.DrawLine(p, e.Bounds.X, e.Bounds.Height / 2 + 1, e.Bounds.Width, e.Bounds.Height / 2 + 1);			
			p.Dispose(); p = null;
		}
	}
	class PlotConverter : ExpandableObjectConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destType)
		{
			if (destType == typeof(string) && value is Plot)
				return ((Plot) value).PlotStyle.ToString() + "; " + ((Plot) value).Pen.DashStyle.ToString() + "; " + ((Plot) value).Pen.Width.ToString() + "px";
 
			return base.ConvertTo(context, culture, value, destType);
		}
		
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			PenConverter						pc = new PenConverter(new GetTrueObjectDelegate(GetPen));
			PropertyDescriptorCollection		propertyDescriptorCollection = new System.ComponentModel.PropertyDescriptorCollection(null);			

			foreach (PropertyDescriptor descriptor in base.GetProperties(context, component, attrs))
			{
				if (descriptor.Name == "PlotStyle") 
					propertyDescriptorCollection.Add(new DynamicPropertyDescriptor(descriptor));
			}
			
			foreach (PropertyDescriptor descriptor in pc.GetProperties(context, ((Plot) component).Pen, attrs))
			{
				propertyDescriptorCollection.Add(descriptor);
			}			
			
			return propertyDescriptorCollection;
		}
		
		/// <summary>
		/// Mirrors LineConverter.GetPen, redirecting pen descriptors to the Plot's Pen.
		/// </summary>
		internal object GetPen(object component) { return ((Plot) component).Pen; }					
	}
	
	class PlotEditor : UITypeEditor
	{
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
            return true;
		}
	
		public override void PaintValue(PaintValueEventArgs e)
		{
			SolidBrush	brush = new System.Drawing.SolidBrush(Color.White);
			e.Graphics.FillRectangle(brush, e.Bounds);
			brush.Dispose();
			
			Pen p = new Pen(((Plot) e.Value).Pen.Color,2f);
			
			// The Graphics belongs to the grid, so its smoothing mode is saved here and restored
			// after drawing.
			System.Drawing.Drawing2D.SmoothingMode oldSmoothingMode = e.Graphics.SmoothingMode;
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			
			if (((Plot) e.Value).PlotStyle == PlotStyle.Line)
			{
				// Line style is drawn as a three-segment zigzag. For bounds 30x15, the points run
				// (X,15), (10,5), (20,10), (30,0).
				e.Graphics.DrawLine(p, e.Bounds.X, e.Bounds.Height, e.Bounds.Width / 3, e.Bounds.Height / 3);
				e.Graphics.DrawLine(p, e.Bounds.Width / 3, e.Bounds.Height / 3, 2 * e.Bounds.Width / 3, 2 * e.Bounds.Height / 3);
				e.Graphics.DrawLine(p, 2 * e.Bounds.Width / 3, 2 * e.Bounds.Height / 3, e.Bounds.Width, 0);
			}
			else
			{
				// Any other style is drawn as three vertical bars reaching the bottom edge. For
				// bounds 30x15, they sit at x=8, 16 and 23, with tops at 7, 10 and 2.
				e.Graphics.DrawLine(p, e.Bounds.Width / 4 + 1, e.Bounds.Height / 3 + 2, e.Bounds.Width / 4 + 1, e.Bounds.Height);
				e.Graphics.DrawLine(p, 2 * e.Bounds.Width / 4 + 1, 2 * e.Bounds.Height / 3, 2 * e.Bounds.Width / 4 + 1, e.Bounds.Height);
				e.Graphics.DrawLine(p, 3 * e.Bounds.Width / 4 + 1, 2, 3 * e.Bounds.Width / 4 + 1, e.Bounds.Height);
			}
			
			e.Graphics.SmoothingMode = oldSmoothingMode;
			
			p.Dispose(); p = null;
		}
	}
}
