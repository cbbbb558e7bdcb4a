/*
 * Shows a drawing's editable settings in a property grid and writes edits back through the grid.
 * Assigning ChartObject wraps the drawing in a Settings descriptor, which exposes only the names
 * in the settings table that the drawing has and can write. Each shown setting is a
 * DynamicPropertyDescriptor that maps the grid's component back to the drawing and gives Pen-typed
 * settings the chart's pen editor. On close, the anchor's bar time is recomputed, other charts of
 * the instrument are notified and the chart is arranged again. The subclasses add only a typed
 * accessor and, for some of them, a fixed title.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The properties dialog of a drawing tool: the tool's settings (pens, anchors, text,
	/// locking, scaling) in a property grid, changed on the drawn object as they are edited; the
	/// chart repaints when it closes, and a tool attached to an instrument is passed on to the
	/// instrument's other charts.
	/// </summary>
	public class DrawingToolProperties : Form
	{
		private ChartControl	chartControl;
		private ChartObject		chartObject;
		private PropertyGrid	grdProperties;
		private Button			btnOk;
		protected int			panelIdx;

		public DrawingToolProperties(ChartControl chartControl, int panelIdx, string name)
		{
			this.chartControl	= chartControl;
			this.panelIdx		= panelIdx;
			grdProperties		= new PropertyGrid();
			btnOk				= new Button();
			SuspendLayout();

			grdProperties.Location		= new Point(8, 8);
			grdProperties.Size			= new Size(344, 340);
			grdProperties.Anchor		= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			grdProperties.ToolbarVisible = false;
			btnOk.Text					= "OK";
			btnOk.DialogResult			= DialogResult.OK;
			btnOk.Location				= new Point(277, 356);
			btnOk.Anchor				= AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { grdProperties, btnOk });

			AcceptButton		= btnOk;
			// Escape clicks the OK button, so the dialog has no separate cancel path and always
			// closes with DialogResult.OK.
			CancelButton		= btnOk;
			ClientSize			= new Size(360, 388);
			MinimizeBox			= false;
			ShowInTaskbar		= false;
			StartPosition		= FormStartPosition.CenterParent;
			// A null or empty name gives "Drawing Object Properties"; "Ruler" gives "Ruler
			// Properties".
			Text				= (name == null || name.Length == 0 ? "Drawing Object" : name) + " Properties";
			ResumeLayout(false);
		}

		internal ChartControl ChartControl
		{
			get { return chartControl; }
			set { chartControl = value; }
		}

		protected ChartObject ChartObject
		{
			get { return chartObject; }
			set
			{
				chartObject = value;
				// A new wrapper replaces the grid's object on each assignment; until this runs the
				// grid is empty and OnClosed skips its bar-time and notification steps.
				grdProperties.SelectedObject = new Settings(value);
			}
		}

		/// <summary>
		/// The drawing's settings by property name and the name the grid shows; the pens get the
		/// chart's pen editor and converter.
		/// </summary>
		private static readonly string[,] settings = {
			{ "Pen", "Pen" }, { "PenUpper", "Pen upper" }, { "PenLower", "Pen lower" }, { "Color", "Color" }, { "AreaColor", "Area color" },
			{ "AreaOpacity", "Area opacity" }, { "Text", "Text" }, { "TextColor", "Text color" }, { "Font", "Font" }, { "Alignment", "Alignment" },
			{ "TextPosition", "Text position" }, { "StartTime", "Start time" }, { "StartY", "Start value" }, { "Time", "Time" }, { "Y", "Value" },
			{ "MiddleTime", "Middle time" }, { "MiddleY", "Middle value" }, { "EndTime", "End time" }, { "EndY", "End value" },
			{ "ExtendLeft", "Extend left" }, { "ExtendRight", "Extend right" }, { "PriceType", "Price type" }, { "StdDevUpper", "Std. dev. upper" },
			{ "StdDevLower", "Std. dev. lower" }, { "AutoScale", "Auto scale" }, { "Locked", "Lock" } };

		/// <summary>The drawing as the grid shows it: its settings only.</summary>
		private class Settings : CustomTypeDescriptor
		{
			private ChartObject chartObject;

			/// <summary>
			/// The base descriptor is the drawing's own, so members not overridden here (class
			/// name, attributes, converter) come from the drawing.
			/// </summary>
			public Settings(ChartObject chartObject) : base(TypeDescriptor.GetProvider(chartObject).GetTypeDescriptor(chartObject))
			{
				this.chartObject = chartObject;
			}

			public override PropertyDescriptorCollection GetProperties()
			{
				return GetProperties(null);
			}

			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				// Read from the drawing itself, not from this wrapper, so these are the drawing's
				// real properties.
				PropertyDescriptorCollection all = TypeDescriptor.GetProperties(chartObject);
				PropertyDescriptorCollection shown = new PropertyDescriptorCollection(null);
				for (int i = 0; i < settings.GetLength(0); i++)
				{
					// A name the drawing lacks yields null and is skipped. For example, a drawing
					// with both StartTime and Time shows only Start time, while one with Time and
					// no StartTime shows Time.
					PropertyDescriptor descriptor = all[settings[i, 0]];
					// the start anchor is shown once, as start time and value where the drawing has them
					if (descriptor == null || descriptor.IsReadOnly || (settings[i, 0] == "Time" || settings[i, 0] == "Y") && all["StartTime"] != null)
						continue;
					// Only Pen-typed settings get the extra editor and converter; all others keep
					// their own attributes.
					Attribute[] attribs = descriptor.PropertyType == typeof(Pen)
						? new Attribute[] { new EditorAttribute(typeof(PenEditor), typeof(UITypeEditor)), new TypeConverterAttribute(typeof(PenConverter)) }
						: new Attribute[0];
					// The delegate hands back the drawing for whatever component the grid passes,
					// which is this wrapper.
					DynamicPropertyDescriptor setting = new DynamicPropertyDescriptor(descriptor, delegate(object component) { return chartObject; }, attribs);
					// The grid shows the readable name from the table's second column in place of
					// the property name.
					setting.displayName = settings[i, 1];
					shown.Add(setting);
				}
				return shown;
			}

			// the settings own them (each reaches the drawing itself): Mono's grid shows the owner
			// in place of its object once a value is refused
			public override object GetPropertyOwner(PropertyDescriptor pd)
			{
				return this;
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// a time set here drops the anchor's bar: found again on the drawing's bars
			Data.Bars bars = chartObject == null ? null : chartObject.GetBaseBars(chartControl);
			// If the drawing has no base bars, the chart's first series is used; with neither
			// available, the bar time is left unchanged.
			if (chartObject != null && (bars != null || chartControl.BarsArray.Length > 0))
				chartObject.UpdateBarTime(chartControl, bars != null ? bars : chartControl.BarsArray[0]);
			// Listeners hear of the change only when the drawing is on an instrument, is attached
			// to an Instrument and a handler is subscribed; the change is reported as Moved.
			if (chartObject != null && ChartControl.IsChartObjectOnInstrument(chartObject) && chartObject.AttachedTo is Instrument
				&& ChartControl.globalChartObjectChangedEventHandler != null)
				ChartControl.globalChartObjectChangedEventHandler(chartControl, new GlobalChartObjectChangedEventArgs((Instrument) chartObject.AttachedTo, chartObject, ChangedAction.Moved));
			// Runs after the bar time is updated and listeners are notified, so the arranged chart
			// uses the final anchor values.
			chartControl.Arrange();
			base.OnClosed(e);
		}
	}

	/// <summary>
	/// The typed accessor casts the stored drawing, so reading it throws InvalidCastException when
	/// a drawing of another type was assigned through the base property.
	/// </summary>
	public class ChartLineProperties : DrawingToolProperties
	{
		public ChartLineProperties(ChartControl chartControl, int panelIdx, string name) : base(chartControl, panelIdx, name) {}

		internal ChartLine ChartLine
		{
			get { return (ChartLine) ChartObject; }
			set { ChartObject = value; }
		}
	}

	public class ChartRulerProperties : DrawingToolProperties
	{
		public ChartRulerProperties(ChartControl chartControl, int panelIdx, string name) : base(chartControl, panelIdx, name) {}

		internal ChartRuler ChartRuler
		{
			get { return (ChartRuler) ChartObject; }
			set { ChartObject = value; }
		}
	}

	public class ChartMarkerProperties : DrawingToolProperties
	{
		public ChartMarkerProperties(ChartControl chartControl, int panelIdx, string name) : base(chartControl, panelIdx, name) {}

		internal ChartMarker ChartMarker
		{
			get { return (ChartMarker) ChartObject; }
			set { ChartObject = value; }
		}
	}

	public class ChartShapeProperties : DrawingToolProperties
	{
		public ChartShapeProperties(ChartControl chartControl, int panelIdx, string name) : base(chartControl, panelIdx, name) {}

		internal ChartShape ChartShape
		{
			get { return (ChartShape) ChartObject; }
			set { ChartObject = value; }
		}
	}

	public class ChartTextProperties : DrawingToolProperties
	{
		/// <summary>
		/// These subclasses fix their title, giving for example "Text Properties".
		/// </summary>
		public ChartTextProperties(ChartControl chartControl, int panelIdx) : base(chartControl, panelIdx, "Text") {}

		internal ChartText ChartText
		{
			get { return (ChartText) ChartObject; }
			set { ChartObject = value; }
		}
	}

	public class ChartTrendChannelProperties : DrawingToolProperties
	{
		public ChartTrendChannelProperties(ChartControl chartControl, int panelIdx) : base(chartControl, panelIdx, "Trend Channel") {}

		internal ChartTrendChannel ChartTrendChannel
		{
			get { return (ChartTrendChannel) ChartObject; }
			set { ChartObject = value; }
		}
	}

	public class RegressionChannelProperties : DrawingToolProperties
	{
		public RegressionChannelProperties(ChartControl chartControl, int panelIdx) : base(chartControl, panelIdx, "Regression Channel") {}

		internal RegressionChannel RegressionChannel
		{
			get { return (RegressionChannel) ChartObject; }
			set { ChartObject = value; }
		}
	}
}
