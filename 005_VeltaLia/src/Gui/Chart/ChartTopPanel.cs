/*
 * Defines the chart style base class with a registry indexed by ChartStyleType, filled by Register
 * from concrete styles, plus discovery that runs the static constructors of ChartStyle subclasses
 * found in loaded assemblies. GetInstance and Supported both run discovery first, so a style type
 * is available only once its assembly is loaded and its initializer has registered it. ToXml and
 * FromXml round-trip a style's width, type, colors and pens, with FromXml applying saved values to
 * a Clone of the registered instance. The type converter maps style types to display names for
 * property grids, and the two small classes hold y-axis tick and zoom values.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;

using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using VeltaLia.Strategy;

using System.Xml.Serialization;
#endregion

namespace VeltaLia.Gui.Chart
{
	#region YAxisInfo
	internal class YAxisInfo
	{
		internal int	 yTick;
		internal float   labelY			= -1;
		internal string  valStr			= "";
	}
	#endregion
	
	#region YAxisTmpValues
	internal class YAxisTmpValues
	{
		/// <summary>
		/// max and min are seeded at opposite extremes for a running maximum and minimum;
		/// saveBarsMax and saveBarsMin are seeded the other way round, while saveIndMax and
		/// saveIndMin follow max and min.
		/// </summary>
		internal double max = double.MinValue;
		internal double min = double.MaxValue;

		internal double saveBarsMax = double.MaxValue;
		internal double saveBarsMin = double.MinValue;

		internal double saveIndMax = double.MinValue;
		internal double saveIndMin = double.MaxValue;
		
		internal bool	addMaxTick;
		internal bool	addMinTick;
		
		internal double maxMinusMinWithoutZoom;
		internal int	saveBarsCountBuf;
		internal int	saveBarsCountZoomBuf;
		internal int	saveBarsPainted;
		internal int	saveBarsPaintedZoomBuf;
		internal int	saveLastBarPainted;
		internal int	saveLastBarPaintedZoomBuf;
		
		internal TimeSpan	saveTimePainted = TimeSpan.Zero;
		internal TimeSpan	saveTimePaintedZoomBuf = TimeSpan.Zero;
		
		internal double		saveYZoom;
		internal double		saveYZoomMax;
		internal double		saveYZoomMin;
		internal double		startZoomMax;
		internal double		startZoomMin;
		
		internal DateTime	saveLastBarTimePainted = Cbi.Globals.MinDate;
		internal DateTime	saveLastBarTimePaintedZoomBuf = Cbi.Globals.MinDate;
		
		internal double yZoom = 1;
	}
	#endregion
	
	#region ChartStyle
	/// <summary>
	/// Represents the base class for a chart style
	/// </summary>
	public abstract class ChartStyle : ICloneable, IDisposable
	{
		#region Class members
		/// <summary>
		/// One slot per enum value; a style sits at its type's integer value, so a value outside 0
		/// to Length-1 cannot be registered.
		/// </summary>
		private static ChartStyle[] chartStyles = new ChartStyle[Enum.GetValues(typeof(ChartStyleType)).Length];
		/// <summary>
		/// Assemblies already scanned by RegisterLoaded; also the lock object for the add-on load
		/// and the scan.
		/// </summary>
		private static ArrayList assembliesRegistered = new ArrayList();
		private static bool addOnsLoaded;
		
		private double				barWidth		= 2;
		private ChartStyleType		chartStyleType	= ChartStyleType.CandleStick;
		private Color				downColor		= Color.Red;
		private Pen					pen				= new Pen(Color.Black, 1);
		private Pen					pen2			= new Pen(Color.Black, 1);
		private Color				upColor			= Color.LightGreen;
		#endregion
		
		#region Constructor/Destructors
		public ChartStyle() {}
		public ChartStyle(ChartStyleType chartStyleType)
		{
			this.chartStyleType = chartStyleType;
		}
		#endregion
		
		#region GUI display properies
		[Description("Bar width.")]
		[Category("\rChart Style")]
		[Gui.Design.DisplayName("\r\r\rBar width")]
		public int BarWidthUI
		{
			// The UI view rounds and clamps to at least 1: a stored 2.5 shows as 2 because
			// Convert.ToInt32 rounds half to even, a stored 0.3 shows as 1, and setting 0 stores
			// 1.
			get { return Math.Max(1, Convert.ToInt32(barWidth)); }
			set { barWidth = Math.Max(1, value); }
		}

		[Browsable(false)] // this is hidden
		public double BarWidth
		{
			// Raw width with no clamp, used by the XML methods, so fractional and sub-1 values
			// survive a round trip.
			get { return barWidth; }
			set { barWidth = value; }
		}        
		
		[Browsable(false)]
		public ChartStyleType ChartStyleType
		{
			get { return chartStyleType; }
			set { chartStyleType = value; }
		}
		
		[XmlIgnore]
		[Category("\rChart Style")]
		[Description("Color for down bars.")]
		[Gui.Design.DisplayName("\r\r\rColor for down bars")]
		public virtual Color DownColor
		{
			get { return downColor; }
			set { downColor = value; }
		}
		
        /// <summary>
        /// Candle outline.
        /// </summary>
		[Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[XmlIgnore]
		[Description("Candle outline.")]
		[TypeConverter(typeof(PenConverter))]
		[Gui.Design.DisplayName("\r\r\rCandle outline")]
		[Category("\rChart Style")]
		public Pen Pen
		{
			get { return pen; }
			protected set 
			{ 
				// The current pen is disposed before the value returned by Globals.Clone is
				// stored; FromXml sets this protected setter from within the class.
				if (pen != null)
					pen.Dispose();
				pen = Globals.Clone(value); 
			}
		}
		
		[Category("\rChart Style")]
		[Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(PenConverter))]
		[XmlIgnore]
		[Gui.Design.DisplayName("\r\r\rPen2")]
		public Pen Pen2
		{
			get { return pen2; }
			protected set 
			{ 
				if (pen2 != null)
					pen2.Dispose();
				pen2 = Globals.Clone(value); 
			}
		}
		
		/// <summary>
		/// Returns the child properties of the chart style that are not explicitly marked as browsable.
		/// </summary>
		public virtual PropertyDescriptorCollection GetProperties(PropertyDescriptor propertyDescriptor, ChartStyle chartStyle, Attribute[] attributes)
		{
			System.ComponentModel.PropertyDescriptorCollection eventDescriptions = new System.ComponentModel.PropertyDescriptorCollection(null, false);
			// A child property is kept only when none of its attributes is BrowsableAttribute with
			// Browsable true, so ones marked Browsable(false) or with no such attribute are
			// returned.
			foreach (PropertyDescriptor eventDescriptor in propertyDescriptor.GetChildProperties(chartStyle, attributes)) // uses attributes to decide which pd's to show
			{
				bool isBrowsable = false;
				foreach (Attribute attribute in eventDescriptor.Attributes)
				{
					if (attribute is BrowsableAttribute)
						if ((attribute as BrowsableAttribute).Browsable)
							isBrowsable = true;
				}
				if (!isBrowsable)
					eventDescriptions.Add(eventDescriptor);
			}
			return eventDescriptions;
		}
		
		[Category("\rChart Style")]
		[Description("Color for up bars.")]
		[XmlIgnore]
		[Gui.Design.DisplayName("\r\r\rColor for up bars")]
		public virtual Color UpColor
		{
			get { return upColor; }
			set { upColor = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Settings are copied onto an existing pen rather than replacing it, so anything holding
		/// the target pen sees the new settings.
		/// </summary>
		internal static void CopyPenProperties(Pen from, Pen to)
		{
			to.Alignment	= from.Alignment;
			to.DashStyle	= from.DashStyle;
			to.LineJoin		= from.LineJoin;
			to.Brush		= from.Brush;
			to.Color		= from.Color;
			to.DashCap		= from.DashCap;
			to.DashOffset	= from.DashOffset;
			to.EndCap		= from.EndCap;
			to.MiterLimit	= from.MiterLimit;
			to.StartCap		= from.StartCap;
			to.Transform	= from.Transform;
			to.Width		= from.Width;
		}
		#endregion
		
		#region Abstract members
		[Browsable(false)]
		[XmlIgnore]
		public abstract string DisplayName { get; }
		[Browsable(false)]
		[XmlIgnore]
		public abstract bool IsTransparent { get; }
		
		public abstract object Clone();
		public abstract int GetBarPaintWidth(int barWidth);
		public abstract void PaintBars(ChartControl chartControl, Graphics graphics, Bars bars, int panelIdx, int fromIdx, int toIdx, Rectangle bounds, double max, double min);
		#endregion
		
		#region Static methods
		public static ChartStyle GetInstance(ChartStyleType chartStyleType)
		{
			// Discovery runs before the lookup so styles from newly loaded assemblies are found;
			// an unregistered type throws ArgumentException.
			RegisterLoaded();
			if (chartStyles[(int) chartStyleType] == null)
				throw new ArgumentException("ChartStyleType " + (int) chartStyleType + " not supported");
			return chartStyles[(int) chartStyleType];
		}

		public static ChartStyle FromXml(string xml)
		{
			XmlDocument xml_doc = new XmlDocument();
			// A null resolver keeps LoadXml from fetching external entities or DTDs.
			xml_doc.XmlResolver = null;
			xml_doc.LoadXml(xml);

			// Each element written by ToXml must be present, as a missing one makes the indexer
			// return null and InnerText throw; BarWidth is parsed with the invariant culture, so
			// "2.5" reads back as 2.5 on any locale.
			ChartStyle cs	= (ChartStyle) GetInstance((ChartStyleType) Enum.Parse(typeof(ChartStyleType), xml_doc["ChartStyle"]["ChartStyleType"].InnerText)).Clone();
			cs.BarWidth		= Convert.ToDouble(xml_doc["ChartStyle"]["BarWidth"].InnerText, CultureInfo.InvariantCulture);
			cs.DownColor	= SerializableColor.FromString(xml_doc["ChartStyle"]["DownColor"].InnerText);
			cs.Pen			= SerializablePen.FromXml(xml_doc["ChartStyle"]["Pen"].InnerText);
			cs.Pen2			= SerializablePen.FromXml(xml_doc["ChartStyle"]["Pen2"].InnerText);
			cs.UpColor		= SerializableColor.FromString(xml_doc["ChartStyle"]["UpColor"].InnerText);
			return cs;
		}

		/// <summary>
		/// Each chart style registers itself from its type's initializer (a static field set by
		/// Register); this runs the initializers of the styles in every assembly loaded so far,
		/// the core's and the add-ons' (as 007's Line on Close, VeltaLia.GuiChart.dll, loaded
		/// first from beside VeltaLia.Core.dll when it is there), once per assembly.
		/// </summary>
		private static void RegisterLoaded()
		{
			// The add-on library is loaded at most once, only if Globals.Assemblies has no entry
			// for it and the file exists, with the flag checked under the lock.
			lock (assembliesRegistered)
				if (!addOnsLoaded)
				{
					addOnsLoaded = true;
					string file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ChartStyle).Assembly.Location), "VeltaLia.GuiChart.dll");
					if (Globals.Assemblies["VeltaLia.GuiChart"] == null && System.IO.File.Exists(file))
						Globals.Assemblies["VeltaLia.GuiChart"] = System.Reflection.Assembly.LoadFrom(file);
				}

			// The assembly list is taken after the add-on load, so that library is scanned in this
			// same call.
			System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			lock (assembliesRegistered)
				foreach (System.Reflection.Assembly assembly in assemblies)
				{
					// When every listed assembly has already been recorded the scan stops, e.g. 40
					// loaded and 40 recorded skips all work.
					if (assembliesRegistered.Count == assemblies.Length)
						break;
					if (assembliesRegistered.Contains(assembly))
						continue;
					// Assemblies are recorded before inspection, so dynamic ones and ones whose
					// types fail to load are not scanned again.
					assembliesRegistered.Add(assembly);
					if (assembly.IsDynamic)
						continue;
					Type[] types;
					// On a partial load failure the types that did load are still used; failed
					// entries are null and skipped below.
					try { types = assembly.GetTypes(); }
					catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
					// Running the static constructor of each concrete subclass is what makes it
					// register itself; the runtime runs a type initializer at most once.
					foreach (Type type in types)
						if (type != null && type.IsSubclassOf(typeof(ChartStyle)) && !type.IsAbstract)
							System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				}
		}

		public static bool Register(ChartStyle chartStyle)
		{
			try
			{
				// A later registration for the same type replaces the earlier one; an out-of-range
				// enum value throws, is logged as an alert and returns false.
				chartStyles[(int)chartStyle.ChartStyleType] = chartStyle;
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to register chart style '" + chartStyle.GetType().FullName + "': " + ex.Message, LogLevel.Alert));
				return false;
			}
			return true;
		}
		
		[Browsable(false)]
		[XmlIgnore]
		public static ChartStyleType[] Supported
		{
			get
			{
				RegisterLoaded();
				ArrayList styles = new ArrayList();
				
				// Types come out in ascending integer order, because the array slots are visited
				// by index.
				foreach (ChartStyle chartStyle in chartStyles)
					if (chartStyle != null)
						styles.Add(chartStyle.ChartStyleType);

				ChartStyleType[] s = new ChartStyleType[styles.Count];
				styles.CopyTo(s);
				return s;
			}
		}

		public static string ToXml(ChartStyle chartStyle)
		{
			XmlDocument xml_doc = new XmlDocument();
			xml_doc.AppendChild(xml_doc.CreateElement("ChartStyle"));
			xml_doc["ChartStyle"].AppendChild(xml_doc.CreateElement("BarWidth"));
			xml_doc["ChartStyle"].AppendChild(xml_doc.CreateElement("ChartStyleType"));
			xml_doc["ChartStyle"].AppendChild(xml_doc.CreateElement("DownColor"));
			xml_doc["ChartStyle"].AppendChild(xml_doc.CreateElement("Pen"));
			xml_doc["ChartStyle"].AppendChild(xml_doc.CreateElement("Pen2"));
			xml_doc["ChartStyle"].AppendChild(xml_doc.CreateElement("UpColor"));

			// The invariant culture for the width keeps the text readable by FromXml on any
			// locale; the pens and colors are stored as the strings produced by SerializablePen
			// and SerializableColor.
			xml_doc["ChartStyle"]["BarWidth"].InnerText			= chartStyle.BarWidth.ToString(CultureInfo.InvariantCulture);
			xml_doc["ChartStyle"]["ChartStyleType"].InnerText	= chartStyle.ChartStyleType.ToString();
			xml_doc["ChartStyle"]["DownColor"].InnerText		= SerializableColor.ToString(chartStyle.DownColor);
			xml_doc["ChartStyle"]["Pen"].InnerText				= SerializablePen.ToXml(chartStyle.Pen);
			xml_doc["ChartStyle"]["Pen2"].InnerText				= SerializablePen.ToXml(chartStyle.Pen2);
			xml_doc["ChartStyle"]["UpColor"].InnerText			= SerializableColor.ToString(chartStyle.UpColor);
			return xml_doc.InnerXml;
		}
		#endregion
		
		#region IDisposable members
		public virtual void Dispose()
		{
			// Only the two pens hold resources here; colors need no disposal.
			pen.Dispose();
			pen2.Dispose();
		}
		#endregion
	}
	#endregion

	#region ChartStyleTypeConverter
	public class ChartStyleTypeConverter : TypeConverter
	{
		/// <summary>
		/// Filled once in the constructor from Supported, so styles registered after this converter
		/// is built are missing from its standard values.
		/// </summary>
		private ArrayList chartStylesTypes = new ArrayList();
		
		private class Comparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((ChartStyleType) x).CompareTo(((ChartStyleType) y));
			}
		}

		public ChartStyleTypeConverter()
		{
			foreach (ChartStyleType chartStylesType in ChartStyle.Supported)
				chartStylesTypes.Add(chartStylesType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType == typeof(ChartStyleType))
				return true;
			return base.CanConvertTo(context, destType);
		}

		/// <summary>
		/// A string maps to the first supported type whose display name matches exactly, case
		/// included; unmatched strings go to the base converter, which throws.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
				foreach (ChartStyleType s in ChartStyle.Supported )
					if (ChartStyle.GetInstance(s).DisplayName == (string) value) 
						return s;
			return base.ConvertFrom (context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			// Any ChartStyleType becomes its style's display name whatever destType is; an
			// unregistered type makes GetInstance throw.
			if (value is ChartStyleType)
				return ChartStyle.GetInstance((ChartStyleType) value).DisplayName;
			return base.ConvertTo (context, culture, value, destType);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (context == null)
				return null;
			// For bars data only styles that the period's bars type supports and that are
			// registered are offered, in the bars type's order; other contexts get every
			// registered style.
			if (context.Instance is BarsData)
			{
				ArrayList types = new ArrayList();
				foreach (ChartStyleType chartStyleType in BarsType.GetInstance((context.Instance as BarsData).Period).ChartStyleTypesSupported)
					if (chartStylesTypes.Contains(chartStyleType))
						types.Add(chartStyleType);
				return new StandardValuesCollection(types);
			}
			else
				return new StandardValuesCollection(chartStylesTypes);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Exclusive values restrict the property grid to the drop-down list, with no free-text
			// entry.
			return true;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
	#endregion
}
