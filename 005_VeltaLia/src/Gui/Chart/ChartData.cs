/*
 * Holds one chart's display and order-entry settings: colors, pens, a font, date/time label
 * formats, on/off flags, numeric limits and a list of panel data. Each Color, Pen and Font
 * property is kept out of XML and paired with a string or Serializable* property, so XmlSerializer
 * saves and restores that value through the pair. The static Copy method moves every IChartData
 * setting from one object to another. It clones pens and the font, and when both sides are
 * ChartControl it also clones the panel list and resets the zoom. The static AutoRemoveObjects
 * value is read lazily from configuration and shared by all instances. Dispose releases the GDI+
 * objects held in fields.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Strategy;
using VeltaLia.Gui.Design;
using System.Collections;
#endregion

// This namespace holds all chart elements in this project
namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Implements IChartData with a parameterless constructor and public read/write properties,
	/// which is the shape XmlSerializer needs to create the object and fill it from XML.
	/// </summary>
	public class ChartData : IChartData
	{
		#region Declarations

		/// <summary>
		/// Kept out of XML; ActionColorSerialize carries this value instead. Every other Color
		/// property marked XmlIgnore below follows the same pattern with its own *Serialize string
		/// property.
		/// </summary>
		[XmlIgnore]
		public Color ActionColor
		{	
			get { return actionColor; }
			set { actionColor = value; }
		}

		/// <summary>
		/// The getter encodes the color as text through SerializableColor, and the setter decodes
		/// the text and assigns it through ActionColor. Loading XML therefore sets the color even
		/// though ActionColor itself is ignored.
		/// </summary>
		public string ActionColorSerialize
		{
			get { return SerializableColor.ToString(ActionColor); }
			set { ActionColor = SerializableColor.FromString(value); }
		}

		private bool								advancedOptions;

		public bool AdvancedOptions
		{
			get { return advancedOptions; }
			set { advancedOptions = value; }
		}

		private bool								alwaysOnTop;

		public bool AlwaysOnTop
		{
			get { return alwaysOnTop; }
			set { alwaysOnTop = value; }
		}

		[XmlIgnore]
		public Color AxisColor
		{	
			get { return axisColor; }
			set { axisColor = value; }
		}

		public string AxisColorSerialize
		{
			get { return SerializableColor.ToString(AxisColor); }
			set { AxisColor = SerializableColor.FromString(value); }
		}
		
		[XmlIgnore]
		public Color BackColor
		{	
			get { return backColor; }
			set { backColor = value; }
		}

		public string BackColorSerialize
		{
			get { return SerializableColor.ToString(BackColor); }
			set { BackColor = SerializableColor.FromString(value); }
		}

		/// <summary>
		/// Negative input is clamped, so setting -5 stores 0, while setting 6 stores 6.
		/// </summary>
		public int BarMarginRight
		{	
			get { return barMarginRight; }
			set { barMarginRight = Math.Max(0, value); }
		}

		/// <summary>
		/// Integer view of the double barSpace. The getter truncates, so 10.7 reads as 10. The
		/// setter clamps negatives to 0. It is ignored for XML so the fractional value is not lost
		/// on save.
		/// </summary>
		[XmlIgnore]
		public int BarSpace
		{	
			get { return (int) barSpace; }
			set { barSpace = Math.Max(0, value); }
		}

		/// <summary>
		/// Exposes barSpace unrounded and unclamped; this is the property that is serialized, and
		/// Copy uses it too, so a spacing of 10.7 survives both.
		/// </summary>
		public double BarSpaceIntern
		{	
			get { return barSpace; }
			set { barSpace = value; }
		}

		[XmlIgnore]
		public Color BuyColor
		{	
			get { return buyColor; }
			set { buyColor = value; }
		}

		public string BuyColorSerialize
		{
			get { return SerializableColor.ToString(BuyColor); }
			set { BuyColor = SerializableColor.FromString(value); }
		}

		public ChartCursor ChartCursor
		{	
			get { return chartCursor; }
			set { chartCursor = value; }
		}

		/// <summary>
		/// These initializers are the values a new ChartData has until deserialization or Copy
		/// overwrites them; assignments here bypass the clamping setters.
		/// </summary>
		private Color								actionColor								= Color.AntiqueWhite;
		private AtmStrategySelectionMode			atmStrategySelectionMode				= AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission;
		private Color								axisColor								= Color.Black; 
		private Color								backColor								= Color.White;
		private int									barMarginRight							= 4;
		/// <summary>
		/// Internal double so the assembly can read or adjust spacing at fractional precision;
		/// BarSpace is only its truncated integer face.
		/// </summary>
		internal double								barSpace								= 10;
		private Color								buyColor								= Color.Honeydew;
		private ChartCursor							chartCursor								= ChartCursor.Pointer;
		private bool								chartObjectSelection					= true;
		private bool								chartOpenedInMR;
		private bool								chartTraderEnabled;
		private bool								chartTraderSupported					= true;
		private bool								chartTraderVisible						= true;
		/// <summary>
		/// The three crosshair drawing objects are internal and are replaced, not recolored, by the
		/// CrossHair*Color setters, so a reference taken before a color change points to a disposed
		/// object.
		/// </summary>
		internal Pen								crossHairBuyPen							= new Pen(Color.Lime);
		internal SolidBrush							crossHairLabelBrush						= new SolidBrush(Color.LightGray);
		internal Pen								crossHairSellPen						= new Pen(Color.Red);
		private bool								directChartEntry;
		private Pen									entryPricePen							= new Pen(Color.BurlyWood, 2.0F);
		internal bool								equidistantBars							= true;
		/// <summary>
		/// Default chart font; the Font setter stores whatever reference it is given, and Copy
		/// hands over a clone.
		/// </summary>
		private Font 								font									= new Font("Arial", 8);
		private bool								globalCrossHairScrolling				= true;
		private Color								highlightColor							= Color.PaleGoldenrod;
		private bool								horizontalGridLines						= true;
		private Pen									horizontalGridLinesPen					= new Pen(SystemColors.ControlLight, 1.0f);
		private string								labelFormatYear							= "yyyy";
		/// <summary>
		/// This initializer is overwritten in the constructor by the current culture's short date
		/// pattern, so "MM/dd" is never what a constructed instance holds.
		/// </summary>
		private string								labelFormatDay							= "MM/dd";
		private string								labelFormatMonth						= "MM/yyyy";
		private string 								labelFormatMinute						= "HH:mm";
		private string 								labelFormatSecond						= "HH:mm:ss";
		private string 								labelFormatTick							= "HH:mm";
		private Pen									limitOrderPen							= new Pen(Color.Cyan, 2f);
		private int									orderEntryMode;
		private int									scaleQuantity;
		private Color								sellColor 								= Color.LavenderBlush;
		private bool								showRealizedProfitLoss;
		private bool								snapModeBar								= true;
		private bool 								snapModePrice;
		private int									simulatedOrderVolumeTrigger;
		private bool								stayInDrawMode;
		private bool								stopMarketDefault;
		private bool 								openedRealtime							= true;
		private int									orderPercent							= 25;
		private bool								orderPositionAutoScale					= true;
		/// <summary>
		/// Holds PanelData entries; starts with one after construction, and Copy replaces the whole
		/// list with clones when both sides are ChartControl.
		/// </summary>
		internal ArrayList							panelData								= new ArrayList();
		private CalculationMode						parameterType							= CalculationMode.Ticks;
		private PerformanceUnit						performanceUnit							= PerformanceUnit.Points;
		/// <summary>
		/// Unlike the crosshair objects, this brush is kept for the object's lifetime and only its
		/// Color changes, through the PriceMarkerInactive setter.
		/// </summary>
		internal SolidBrush							priceMarkerInactive						= new SolidBrush(SystemColors.ControlDark);
		private Pen									profitTargetPen							= new Pen(Color.Lime, 2f);
			/// <summary>
			/// Static and shared by every ChartData. The value -1 marks "not loaded yet", and the
			/// getter treats any negative value as that marker.
			/// </summary>
			private static int autoRemoveObjects  = -1;

		/// <summary>
		/// Lazily loads the setting once from configuration under Options/AutoRemoveObjects and
		/// caches it for all charts.
		/// </summary>
		public static int AutoRemoveObjects
		{
			get 
			{
				// Locking on the type object keeps two first callers from both reading
				// configuration or both writing the default.
				lock(typeof(ChartData))
				{
					if(autoRemoveObjects < 0)
					{
						try
						{
							// Reads the stored Int32. Any failure here, whether a missing entry, a
							// wrong type or a bad cast, falls into the catch.
							autoRemoveObjects = (int) new ConfigDeserializer(new String[] {"Options", "AutoRemoveObjects"}, typeof(Int32)).Deserialize();
						}
						catch
						{
							// Falls back to 20 and writes it to the configuration, so later runs
							// find a stored value and skip this path.
							autoRemoveObjects = 20;
							new ConfigSerializer(new String[] {"Options", "AutoRemoveObjects"}, autoRemoveObjects).Serialize();
						}
					}
	
					return autoRemoveObjects;
				}
			}
			// Assigns without the lock. Assigning a negative value makes the next get reload from
			// configuration.
			set {autoRemoveObjects = value;}
		}

		/// <summary>
		/// Minimum refresh interval rules live in the RefreshSeconds setter; this 0.5 default is
		/// assigned directly.
		/// </summary>
		private double								refreshSeconds							= 0.5;
		private bool								showScrollBar							= true;
		private Color					 			simulationBackColor						= Color.SlateGray;
		private Pen									splitterPen								= new Pen(Color.Black, 1.0f);
		private string								stopLimitOffset							= "Off";
		private Pen									stopLimitOrderPen						= new Pen(Color.Violet, 2f);
		private Pen									stopLossPen								= new Pen(Color.Red, 2.0f);
		private Pen									stopMarketOrderPen						= new Pen(Color.Pink, 2f);
		private bool								toolBarEnabled							= true;
		private Color 								upColor 								= Color.LightGreen;
		private bool								useStopMarket							= true;
		private bool								verticalGridLines						= true;
		private Pen									verticalGridLinesPen					= new Pen(SystemColors.ControlLight, 1.0f);

		#endregion

		#region Constructor
		/// <summary>
		/// XmlSerializer also runs this constructor before applying stored values, so a saved
		/// LabelFormatDay replaces the culture pattern set here, and the panel list starts with one
		/// entry.
		/// </summary>
		public ChartData()
		{
			// init default with current culture
			labelFormatDay		= Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern;

			// add one panel
			panelData.Add(new PanelData());
		}
		#endregion

		#region Properties

		public bool ChartObjectSelection
		{	
			get { return chartObjectSelection; }
			set { chartObjectSelection = value; }
		}

		public bool ChartOpenedInMR
		{	
			get { return chartOpenedInMR; }
			set { chartOpenedInMR = value; }
		}

		public bool ChartTraderEnabled
		{	
			get { return chartTraderEnabled; }
			set { chartTraderEnabled = value; }
		}

		/// <summary>
		/// Not written to XML, so a reloaded chart gets the default true, yet Copy still transfers
		/// the current value between live objects.
		/// </summary>
		[XmlIgnore]
		public bool ChartTraderSupported
		{	
			get { return chartTraderSupported; }
			set { chartTraderSupported = value; }
		}

		public bool ChartTraderVisible
		{	
			get { return chartTraderVisible; }
			set { chartTraderVisible = value; }
		}

		/// <summary>
		/// Fixed setting: the getter always returns false and the setter discards its value, so
		/// Copy and deserialization cannot change it.
		/// </summary>
		public bool ConfirmDirectEntry
		{	
			get { return false; }
			set {  }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Copies all IChartData settings from one object to another. Pens and the font are cloned,
		/// so each side owns its own GDI+ objects and one side's Dispose leaves the other's drawing
		/// objects intact.
		/// </summary>
		internal static void Copy(IChartData from, IChartData to)
		{
			// it can get confusing if someone clicks around when access to the chart is possible
			bool enabled	= false;

			// A ChartControl target is disabled while its settings change one by one; its previous
			// Enabled state is kept so it can be restored at the end, rather than forced to true.
			if (to is ChartControl)
			{
				enabled		= ((ChartControl) to).Enabled;
				((ChartControl) to).Enabled	= false;
			}	

			// Each pen passes through Gui.Globals.Clone; assigning the source pen itself would let
			// both objects share, and later dispose, the same instance.
			to.SplitterPen							= Gui.Globals.Clone(from.SplitterPen);

			to.ActionColor							= from.ActionColor;
			to.AdvancedOptions						= from.AdvancedOptions;
			to.AlwaysOnTop							= from.AlwaysOnTop;
			to.AxisColor							= from.AxisColor;
			to.BackColor							= from.BackColor;
			to.BarMarginRight						= from.BarMarginRight;
			// Uses BarSpaceIntern instead of BarSpace so a fractional spacing like 10.7 is copied
			// exactly rather than truncated to 10.
			to.BarSpaceIntern						= from.BarSpaceIntern;
			to.BuyColor								= from.BuyColor;
			to.ChartObjectSelection					= from.ChartObjectSelection;
			to.ChartOpenedInMR						= from.ChartOpenedInMR;
			to.ChartCursor							= from.ChartCursor;
			to.ChartTraderEnabled					= from.ChartTraderEnabled;
			to.ChartTraderVisible					= from.ChartTraderVisible;
			to.ChartTraderSupported					= from.ChartTraderSupported;
			to.ConfirmDirectEntry					= from.ConfirmDirectEntry;
			// Copies colors, not objects: each target setter disposes its own crosshair pen or
			// brush and builds a new one from the color.
			to.CrossHairBuyColor					= from.CrossHairBuyColor;
			to.CrossHairLabelColor					= from.CrossHairLabelColor;
			to.CrossHairSellColor					= from.CrossHairSellColor;
			to.DirectChartEntry						= from.DirectChartEntry;
			to.EntryPricePen						= Gui.Globals.Clone(from.EntryPricePen);
			to.EquidistantBars						= from.EquidistantBars;

			// Only the font clone is guarded. If it fails, the error is logged, the target keeps
			// its current font, and the remaining settings are still copied.
			try
			{
				to.Font								= (Font) from.Font.Clone();
			}
			catch (Exception ex) 
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to set font '" + from.Font + "': " + ex.Message, LogLevel.Error));
			}

			to.GlobalCrossHairScrolling				= from.GlobalCrossHairScrolling;
			to.HighlightColor						= from.HighlightColor;
			to.HorizontalGridLines					= from.HorizontalGridLines;
			to.HorizontalGridLinesPen				= Gui.Globals.Clone(from.HorizontalGridLinesPen);
			to.LabelFormatMonth						= from.LabelFormatMonth;
			to.LabelFormatYear						= from.LabelFormatYear;
			to.LabelFormatDay						= from.LabelFormatDay;
			// LabelFormatSecond is part of this copy, so the target takes the source's second
			// format.
			to.LabelFormatSecond					= from.LabelFormatSecond;
			to.LabelFormatMinute					= from.LabelFormatMinute;
			to.LabelFormatTick						= from.LabelFormatTick;
			to.LimitOrderPen						= Gui.Globals.Clone(from.LimitOrderPen);
			to.OpenedRealtime						= from.OpenedRealtime;
			to.OrderEntryMode						= from.OrderEntryMode;
			to.OrderPercent							= from.OrderPercent;
			to.OrderPositionAutoScale				= from.OrderPositionAutoScale;
			to.ParameterType						= from.ParameterType;
			to.PerformanceUnit						= from.PerformanceUnit;
			// Copies the color only; the target keeps its own brush instance and just recolors it.
			to.PriceMarkerInactive					= from.PriceMarkerInactive;
			to.ProfitTargetPen						= Gui.Globals.Clone(from.ProfitTargetPen);
			to.RefreshSeconds						= from.RefreshSeconds;
			to.ScaleQuantity						= from.ScaleQuantity;
			to.SellColor							= from.SellColor;
			to.ShowRealizedProfitLoss				= from.ShowRealizedProfitLoss;
			to.ShowScrollBar						= from.ShowScrollBar;
			to.SimulationBackColor					= from.SimulationBackColor;
			to.SimulatedOrderVolumeTrigger			= from.SimulatedOrderVolumeTrigger;
			to.SnapModeBar							= from.SnapModeBar;
			to.SnapModePrice						= from.SnapModePrice;
			to.StayInDrawMode						= from.StayInDrawMode;
			to.StopLimitOffset						= from.StopLimitOffset;
			to.StopLimitOrderPen					= Gui.Globals.Clone(from.StopLimitOrderPen);
			to.StopLossPen							= Gui.Globals.Clone(from.StopLossPen);
			to.StopMarketDefault					= from.StopMarketDefault;
			to.StopMarketOrderPen					= Gui.Globals.Clone(from.StopMarketOrderPen);
			to.AtmStrategySelectionMode				= from.AtmStrategySelectionMode;
			to.ToolBarEnabled						= from.ToolBarEnabled;
			to.UseStopMarket						= from.UseStopMarket;
			to.VerticalGridLines					= from.VerticalGridLines;
			to.VerticalGridLinesPen					= Gui.Globals.Clone(from.VerticalGridLinesPen);

			// Panel layout is copied only between two ChartControl objects, after all other
			// settings are in place.
			if (from is ChartControl && to is ChartControl)
			{
				// local panel data is a reference type, need to clone to be safe
				((ChartControl) to).chartData.panelData	= new ArrayList();
				// Each PanelData is cloned into a fresh list, so editing a panel on the target
				// does not change the source chart.
				foreach (PanelData pd in ((ChartControl) from).chartData.panelData)
					((ChartControl) to).chartData.panelData.Add(pd.Clone());

				ChartControl chart = to as ChartControl;
				// Every panel on the target gets both y-axis zoom entries reset to 1.0, so copied
				// settings start unzoomed whatever the target's previous zoom was.
				for (int i = 0; i < chart.Panels.Length; i++)
				{
					ChartPanel panel		= chart.Panels[i];

					panel.yAxisTmpValues[0].yZoom = 1.0;
					panel.yAxisTmpValues[1].yZoom = 1.0;
				}
			}

			// Restores the Enabled state captured at the start, so a target that was already
			// disabled stays disabled.
			if (to is ChartControl)
				((ChartControl) to).Enabled	= enabled;
		}
				
		/// <summary>
		/// Reads the color out of the pen itself; there is no separate color field.
		/// </summary>
		[XmlIgnore]				
		public Color CrossHairBuyColor
		{	
			get { return crossHairBuyPen.Color; }
			set 
			{	
				// The old pen is disposed before the replacement is created. The new pen uses the
				// width that Pen(Color) gives, not the old pen's width.
				crossHairBuyPen.Dispose();
				crossHairBuyPen = new Pen(value); 
			} 
		}

		public string CrossHairBuyColorSerialize
		{
			get { return SerializableColor.ToString(CrossHairBuyColor); }
			set { CrossHairBuyColor = SerializableColor.FromString(value); }
		}

		[XmlIgnore]
		public Color CrossHairLabelColor
		{	
			// Same replace-and-dispose scheme as the crosshair pens, but with a SolidBrush used
			// for the crosshair label.
			get { return crossHairLabelBrush.Color; }
			set 
			{	
				crossHairLabelBrush.Dispose();
				crossHairLabelBrush = new SolidBrush(value); 
			} 
		}

		public string CrossHairLabelColorSerialize
		{
			get { return SerializableColor.ToString(CrossHairLabelColor); }
			set { CrossHairLabelColor = SerializableColor.FromString(value); }
		}

		[XmlIgnore]
		public Color CrossHairSellColor
		{	
			get { return crossHairSellPen.Color; }
			set 
			{	
				crossHairSellPen.Dispose();
				crossHairSellPen = new Pen(value); 
			} 
		}

		public string CrossHairSellColorSerialize
		{
			get { return SerializableColor.ToString(CrossHairSellColor); }
			set { CrossHairSellColor = SerializableColor.FromString(value); }
		}

		public bool DirectChartEntry
		{	
			get { return directChartEntry; }
			set { directChartEntry = value; }
		}

		/// <summary>
		/// Releases every pen, brush and font held in fields. Call it only when the instance is no
		/// longer drawn with, because the property getters keep returning these same objects.
		/// </summary>
		public void Dispose()
		{
			crossHairLabelBrush.Dispose();
			priceMarkerInactive.Dispose();
			crossHairBuyPen.Dispose();
			crossHairSellPen.Dispose();
			entryPricePen.Dispose();
			horizontalGridLinesPen.Dispose();
			limitOrderPen.Dispose();
			profitTargetPen.Dispose();
			splitterPen.Dispose();
			stopLimitOrderPen.Dispose();
			stopLossPen.Dispose();
			stopMarketOrderPen.Dispose();
			verticalGridLinesPen.Dispose();
			font.Dispose();
		}
		
		/// <summary>
		/// Stores the given pen reference without disposing the previous one; callers that must not
		/// share pens pass a clone, as Copy does.
		/// </summary>
		[XmlIgnore]
		public Pen EntryPricePen
		{	
			get { return entryPricePen; }
			set { entryPricePen = value; }
		}

		/// <summary>
		/// Converts through SerializablePen in both directions. Each XML load creates a new Pen via
		/// ToPen and assigns it here.
		/// </summary>
		public SerializablePen EntryPricePenSerializable
		{
			get { return SerializablePen.FromPen(EntryPricePen); }
			set { EntryPricePen = SerializablePen.ToPen(value); }
		}

		public bool EquidistantBars
		{	
			get { return equidistantBars; }
			set { equidistantBars = value; }
		}
		
		[XmlIgnore]
		public Font Font
		{	
			get { return font; }
			set { font = value; }
		}

		/// <summary>
		/// Round-trips the font through SerializableFont; loading replaces the Font reference with
		/// a newly built font.
		/// </summary>
		public SerializableFont FontSerializable
		{
			get { return SerializableFont.FromFont(Font); }
			set { Font = SerializableFont.ToFont(value); }
		}

		public bool GlobalCrossHairScrolling
		{	
			get { return globalCrossHairScrolling; }
			set { globalCrossHairScrolling = value; }
		}
		
		[XmlIgnore]				
		public Color HighlightColor
		{	
			get { return highlightColor; }
			set { highlightColor = value; }
		}

		public string HighlightColorSerialize
		{
			get { return SerializableColor.ToString(HighlightColor); }
			set { HighlightColor = SerializableColor.FromString(value); }
		}

		public bool HorizontalGridLines
		{	
			get { return horizontalGridLines; }
			set { horizontalGridLines = value; }
		}

		[XmlIgnore]
		public Pen HorizontalGridLinesPen
		{	
			get { return horizontalGridLinesPen; }
			set { horizontalGridLinesPen = value; }
		}

		public SerializablePen HorizontalGridLinesPenSerializable
		{
			get { return SerializablePen.FromPen(HorizontalGridLinesPen); }
			set { HorizontalGridLinesPen = SerializablePen.ToPen(value); }
		}

		public string LabelFormatDay
		{	
			get { return labelFormatDay; }
			set { labelFormatDay = value; }
		}
		
		public string LabelFormatMinute
		{	
			get { return labelFormatMinute; }
			set { labelFormatMinute = value; }
		}
		
		public string LabelFormatMonth
		{	
			get { return labelFormatMonth; }
			set { labelFormatMonth = value; }
		}
		
		public string LabelFormatSecond
		{	
			get { return labelFormatSecond; }
			set { labelFormatSecond = value; }
		}
		
		public string LabelFormatTick
		{	
			get { return labelFormatTick; }
			set { labelFormatTick = value; }
		}
		
		public string LabelFormatYear
		{	
			get { return labelFormatYear; }
			set { labelFormatYear = value; }
		}
		
		[XmlIgnore]
		public Pen LimitOrderPen
		{	
			get { return limitOrderPen; }
			set { limitOrderPen = value; }
		}

		public SerializablePen LimitOrderPenSerializable
		{
			get { return SerializablePen.FromPen(LimitOrderPen); }
			set { LimitOrderPen = SerializablePen.ToPen(value); }
		}

		public bool OpenedRealtime
		{	
			get { return openedRealtime; }
			set { openedRealtime = value; }
		}

		public int OrderEntryMode
		{	
			get { return orderEntryMode; }
			set { orderEntryMode = value; }
		}

		public int OrderPercent
		{	
			get { return orderPercent; }
			set { orderPercent = value; }
		}

		public bool OrderPositionAutoScale
		{	
			get { return orderPositionAutoScale; }
			set { orderPositionAutoScale = value; }
		}

		public CalculationMode ParameterType
		{	
			get { return parameterType; }
			set { parameterType = value; }
		}

		public PerformanceUnit PerformanceUnit
		{	
			get { return performanceUnit; }
			set { performanceUnit = value; }
		}
		
		[XmlIgnore]
		public Color PriceMarkerInactive
		{	
			// Reads and writes the brush's own color, so the brush object stays the same across
			// changes.
			get { return priceMarkerInactive.Color; }
			set { priceMarkerInactive.Color = value; }
		}
		
		public string PriceMarkerInactiveSerialize
		{
			get { return SerializableColor.ToString(PriceMarkerInactive); }
			set { PriceMarkerInactive = SerializableColor.FromString(value); }
		}
						
		[XmlIgnore]
		public Pen ProfitTargetPen
		{	
			get { return profitTargetPen; }
			set { profitTargetPen = value; }
		}

		public SerializablePen ProfitTargetPenSerializable
		{
			get { return SerializablePen.FromPen(ProfitTargetPen); }
			set { ProfitTargetPen = SerializablePen.ToPen(value); }
		}

		public double RefreshSeconds
		{	
			get { return refreshSeconds; }
			// Values below 0.1 are raised to 0.1, so setting 0 or 0.05 stores 0.1 and 2 stores 2.
			set { refreshSeconds = Math.Max(0.1, value); }
		}

		public int ScaleQuantity
		{
			get { return scaleQuantity; }
			set { scaleQuantity = value; }
		}

		[XmlIgnore]
		public Color SellColor
		{	
			get { return sellColor; }
			set { sellColor = value; }
		}

		public string SellColorSerialize
		{
			get { return SerializableColor.ToString(SellColor); }
			set { SellColor = SerializableColor.FromString(value); }
		}

		public bool ShowRealizedProfitLoss
		{	
			get { return showRealizedProfitLoss; }
			set { showRealizedProfitLoss = value; }
		}

		public bool ShowScrollBar
		{	
			get { return showScrollBar; }
			set { showScrollBar = value; }
		}

		public int SimulatedOrderVolumeTrigger
		{	
			get { return simulatedOrderVolumeTrigger; }
			set { simulatedOrderVolumeTrigger = value; }
		}

		[XmlIgnore]
		public Color SimulationBackColor
		{	
			get { return simulationBackColor; }
			set { simulationBackColor = value; }
		}

		public string SimulationBackColorSerialize
		{
			get { return SerializableColor.ToString(SimulationBackColor); }
			set { SimulationBackColor = SerializableColor.FromString(value); }
		}

		public bool SnapModeBar
		{	
			get { return snapModeBar; }
			set { snapModeBar = value; }
		}

		public bool SnapModePrice
		{	
			get { return snapModePrice; }
			set { snapModePrice = value; }
		}
		
		[XmlIgnore]
		public Pen SplitterPen
		{	
			get { return splitterPen; }
			set { splitterPen = value; }
		}

		public SerializablePen SplitterPenSerializable
		{
			get { return SerializablePen.FromPen(SplitterPen); }
			set { SplitterPen = SerializablePen.ToPen(value); }
		}

		public bool StayInDrawMode
		{	
			get { return stayInDrawMode; }
			set { stayInDrawMode = value; }
		}

		public string StopLimitOffset
		{	
			get { return stopLimitOffset; }
			set { stopLimitOffset = value; }
		}

		[XmlIgnore]
		public Pen StopLimitOrderPen
		{	
			get { return stopLimitOrderPen; }
			set { stopLimitOrderPen = value; }
		}

		public SerializablePen StopLimitOrderPenSerializable
		{
			get { return SerializablePen.FromPen(StopLimitOrderPen); }
			set { StopLimitOrderPen = SerializablePen.ToPen(value); }
		}

		[XmlIgnore]
		public Pen StopLossPen
		{	
			get { return stopLossPen; }
			set { stopLossPen = value; }
		} 

		public SerializablePen StopLossPenSerializable
		{
			get { return SerializablePen.FromPen(StopLossPen); }
			set { StopLossPen = SerializablePen.ToPen(value); }
		}

		public bool StopMarketDefault
		{	
			get { return stopMarketDefault; }
			set { stopMarketDefault = value; }
		} 

		[XmlIgnore]
		public Pen StopMarketOrderPen
		{	
			get { return stopMarketOrderPen; }
			set { stopMarketOrderPen = value; }
		}

		public SerializablePen StopMarketOrderPenSerializable
		{
			get { return SerializablePen.FromPen(StopMarketOrderPen); }
			set { StopMarketOrderPen = SerializablePen.ToPen(value); }
		}
		
		/// <summary>
		/// Defaults to SelectActiveAtmStrategyOnOrderSubmission from the field initializer and is
		/// copied unchanged by Copy.
		/// </summary>
		public AtmStrategySelectionMode AtmStrategySelectionMode
		{	
			get { return atmStrategySelectionMode; }
			set { atmStrategySelectionMode = value; }
		} 

		public bool ToolBarEnabled
		{	
			get { return toolBarEnabled; }
			set { toolBarEnabled = value; }
		} 

		public bool UseStopMarket
		{	
			get { return useStopMarket; }
			set { useStopMarket = value; }
		}

		public bool VerticalGridLines
		{	
			get { return verticalGridLines; }
			set { verticalGridLines = value; }
		} 

		[XmlIgnore]
		public Pen VerticalGridLinesPen
		{	
			get { return verticalGridLinesPen; }
			set { verticalGridLinesPen = value; }
		} 

		/// <summary>
		/// Last pen pair: saving writes VerticalGridLinesPen through SerializablePen, and loading
		/// replaces that pen with a new one built from the stored data.
		/// </summary>
		public SerializablePen VerticalGridLinesPenSerializable
		{
			get { return SerializablePen.FromPen(VerticalGridLinesPen); }
			set { VerticalGridLinesPen = SerializablePen.ToPen(value); }
		}
		#endregion
	}
}
