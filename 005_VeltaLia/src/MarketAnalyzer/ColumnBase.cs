using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Xml.Serialization;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Code;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using VeltaLia.MarketAnalyzer.UI;
using Globals = VeltaLia.Cbi.Globals;
using DisplayNameAttribute = VeltaLia.Gui.Design.DisplayNameAttribute;

namespace VeltaLia.MarketAnalyzer
{
 	/// <summary>
	/// Represents a market analyzer column object.
	/// </summary>
	[TypeConverter(typeof(ColumnBaseConverter))]
	public class ColumnBase : ICloneable, IDisposable
	{
		#region Variables
		internal const string				loadingDataText							= "...";
		/// <summary>
		/// Holds property values copied by Clone(). SetUp() applies them again after Initialize(),
		/// so Initialize() cannot overwrite values carried over from the source column.
		/// </summary>
		private Hashtable afterInitialize = null; // used by Clone(), if clone is indicator column, we need to set final values to clone after SetUp has been called
		private AlertConditionCollection	alertConditions							= new AlertConditionCollection();
		private Color 						altBarColor								= System.Drawing.Color.Red;
		private Color						backColor								= Color.Empty;
		private Color						barColor								= System.Drawing.Color.Lime;
		private BarGraphGrowthType			barGraphGrowthType;
		private double						barGraphGrowthMaxValue					= 1000;
		private double						barGraphReferenceValue;
		internal BarUpdateEventHandler		barUpdateEventHandler					= null;
		private MarketAnalyzerControl		boardControl;
		private bool						calculateOnBarClose;
		private bool						calculateOnBarCloseConfigurable			= true;
		private DataSeriesHelper			close									= new DataSeriesHelper(null, PriceType.Close);
		private ColumnType					columnType								= ColumnType.Regular;
		private UltraGridCell				cell;
		private CellConditionCollection		cellConditions							= new CellConditionCollection();
		private string						cellConditionText						= string.Empty;
		private bool						dataSeriesConfigurable					= true;
		private Type						dataType								= typeof(double);
		private bool						disposed;
		private FilterConditionCollection	filterConditions						= new FilterConditionCollection();
		private Color 						foreColor								= Color.Empty;
		private int							formatDecimals							= 2;
		private DataSeriesHelper			high 									= new DataSeriesHelper(null, PriceType.High);
		private bool						historical								= true;
		private Connection					fundamentalDataConnection;
		internal bool						hadException							= false;
		private int							highLightSecondsRemaining				= 0;
		private DataSeriesHelper			input									= new DataSeriesHelper(null, PriceType.Close);
		private Instrument					instrument								= new Instrument();
		private double						lastAlertValue							= double.MinValue;
		private double						lastCellConditionValue					= double.MinValue;
		private double						lastFilterConditionValue				= double.MinValue;		
		private int							lastBarProcessed						= -1;
		private DataSeriesHelper			low										= new DataSeriesHelper(null, PriceType.Low);
		private Connection					marketDataConnection;
		private Connection					marketDepthConnection;
		private DataSeriesHelper			median 									= new DataSeriesHelper(null, PriceType.Median);
		private MaximumBarsLookBack			maximumBarsLookBack;
		private string 						name 									= string.Empty;
		private string						oldText									= string.Empty;
		private double						oldVal									= double.NaN;
		private DataSeriesHelper			open									= new DataSeriesHelper(null, PriceType.Open);
		private Period                  	period									= new Period(PeriodType.Minute, 1, MarketDataType.Last);
		private double						relativeColumnWidth						= 1;
		private bool						requiresBars							= true;
		internal bool						sortAscending							= true;
		private bool						running;
		private ColumnBaseDictionary		row;
		private bool						setup;
		private bool						showInTotalRow;
		private ArrayList					subscribedAccounts						= new ArrayList();
		private string 						text 									= string.Empty;
		private bool						textSet;
		private TimeSeriesHelper			time 									= new TimeSeriesHelper(null);
		private DataSeriesHelper			typical 								= new DataSeriesHelper(null, PriceType.Typical);
		private double 						val 									= double.NaN;
		private bool						valueSet;
		private DataSeriesHelper			weighted 								= new DataSeriesHelper(null, PriceType.Weighted);
		private VolumeSeriesHelper			volume									= new VolumeSeriesHelper(null);
		#endregion

		/// <summary>
		/// Alert event call back method.
		/// </summary>
		/// <param name="id">Id of the event</param>
		/// <param name="priority">Event priority</param>
		/// <param name="message">Event message</param>
		/// <param name="soundLocation">Folder path where alert sounds are located</param>
		/// <param name="backColor">Background color which may represent the event</param>
		/// <param name="foreColor">Foreground (text) color which may represent the event</param>
		/// <param name="rearmSeconds">If the event is configured to rearm after a certain time, this is the seconds till rearm-</param>
		public void Alert(string id, Priority priority, string message, string soundLocation, int rearmSeconds, Color backColor, Color foreColor)
		{
			// Alerts fire only on live data, never while historical bars are loading. The id is
			// suffixed with the instrument id so the same alert id stays separate per row.
			if (Instrument != null && !Historical)
			{
				DateTime now = DateTime.Now;
				
				// Prefers the data connection's clock over the local clock for the alert time.
				if (GetType() == typeof(IndicatorColumn) && ((IndicatorColumn)this).Bars.MarketData != null)
					now = ((IndicatorColumn)this).Bars.MarketData.Connection.Now;
				else if (marketDataConnection != null)
					now = marketDataConnection.Now;
				
				Globals.Alerts.ProcessEventArgs(new AlertEventArgs(Instrument, id + Instrument.Id, priority, message, soundLocation, rearmSeconds, backColor, foreColor, now));
			}
		}

		/// <summary>
		/// Throws an alert if filter conditions are met.
		/// </summary>
		[Description("Throws an alert if filter conditions are met.")]
		[Category("Special")]
		[Editor(typeof(CollectionsEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("Alert conditions")]
		public AlertConditionCollection AlertConditions
		{ get { return alertConditions; } }

		/// <summary>
		/// Color for values less than the bar graph reference value.
		/// </summary>
		[Description("Color for values less than the bar graph reference value.")]
		[Category("General")]
		[DisplayName("Color for values < reference value")]
		[XmlIgnore]
		public Color AltBarColor
		{
			get { return altBarColor; }
			set
			{
				if (altBarColor != value)
				{
					// Empty is replaced with Black so a bar graph is never drawn without a colour.
					if (value == Color.Empty)
						altBarColor = Color.Black;
					else
						altBarColor = value;
				}
			}
		}

		[Browsable(false)]
		public string AltBarColorSerialize
		{
			get { return SerializableColor.ToString(AltBarColor); }
			set { AltBarColor = SerializableColor.FromString(value); }
		}

		/// <summary>
		/// Color for background.
		/// </summary>
		[Description("Color for background.")]
		[Category("General")]
		[DisplayName("Color for background")]
		[XmlIgnore]
		public Color BackColor
		{
			get
			{
				// Empty means "inherit from the board", so the getter never returns Empty while a
				// board is attached.
				if (backColor == Color.Empty && boardControl != null)
					return boardControl.BackColor;
				else
					return backColor;
			}
			set
			{
				// Setting Empty resets to the board default: the total-row colour for the total
				// row, otherwise the board colour. This stores a concrete colour rather than
				// Empty.
				if (BackColor != value)
				{
					if (value == Color.Empty)
					{
						if (boardControl == null)
							return;
						
						if (backColor == ((instrument == boardControl.totalRowInstrument) ? boardControl.TotalRowBackColor : boardControl.BackColor))
							return;
						
						backColor = (instrument == boardControl.totalRowInstrument) ? boardControl.TotalRowBackColor : boardControl.BackColor;
					} else
						backColor = value;
					
					if (Cell != null)
						Cell.Appearance.BackColor = BackColor;
				}
			}
		}

		[Browsable(false)]
		public string BackColorSerialize
		{
			// Serializes the raw field, not the getter, so an inherited board colour is saved as
			// Empty.
			get { return SerializableColor.ToString(backColor); }
			set { BackColor = SerializableColor.FromString(value); }
		}

		/// <summary>
		/// Color for values greater than the bar graph reference value.
		/// </summary>
		[Description("Color for values greater than the bar graph reference value.")]
		[Category("General")]
		[DisplayName("Color for values > reference value")]
		[XmlIgnore]
		public Color BarColor
		{
			get { return barColor; }
			set
			{
				if (barColor != value)
				{
					if (value == Color.Empty)
						barColor = Color.Black;
					else
						barColor = value;
				}
			}
		}
		[Browsable(false)]
		public string BarColorSerialize
		{
			get { return SerializableColor.ToString(BarColor); }
			set { BarColor = SerializableColor.FromString(value); }
		}

		/// <summary>
		/// Sets the direction the bar graph grows.
		/// </summary>
		[Description("Sets the direction the bar graph grows.")]
		[Category("General")]
		[DisplayName("Bar graph growth type")]
		[RefreshProperties(RefreshProperties.All)]
		public BarGraphGrowthType BarGraphGrowthType
		{
			get { return barGraphGrowthType; }
			set { barGraphGrowthType = value; }
		}

		/// <summary>
		/// The maximum value displayed for the bar graph.
		/// </summary>
		[Description("The maximum value displayed for the bar graph.")]
		[Category("General")]
		[DisplayName("Max. bar graph display value")]
		public double BarGraphGrowthMaxValue
		{
			get { return barGraphGrowthMaxValue; }
			// The maximum is clamped to at least the reference value. Example: reference 50, set
			// 20, stored 50. The reference setter does not re-clamp.
			set { barGraphGrowthMaxValue = Math.Max(BarGraphReferenceValue, value); }
		}

		/// <summary>
		/// Reference value used as the starting value of growing the bar graph display.
		/// </summary>
		[Description("Reference value used as the starting value of growing the bar graph display.")]
		[Category("General")]
		[DisplayName("Bar graph reference value")]
		public double BarGraphReferenceValue
		{
			get { return barGraphReferenceValue; }
			set { barGraphReferenceValue = value; }
		}

		/// <summary>
		/// Provides access to the parent bar series.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public Bars Bars
		{
			get
			{
				if (input != null && input.DataSeries != null)
					return (Bars)input.DataSeries;
				else
					return null;
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public MarketAnalyzerControl BoardControl
		{
			get { return boardControl; }
			set { boardControl = value; }
		}

		/// <summary>
		/// When true, indicator values are calculated at the close of a bar, 
		/// else on each incoming tick (CPU intensive).
		/// </summary>
		[Description("When true, indicator values are calculated at the close of a bar, else on each incoming tick (CPU intensive).")]
		[Category("General")]
		[DisplayName("Calculate on bar close")]
		public virtual bool CalculateOnBarClose
		{
			get { return calculateOnBarClose; }
			set { calculateOnBarClose = value; }
		}

		/// <summary>
		/// When true, then CalculateOnBarClose is exposed as a 
		/// user parameter.
		/// </summary>
		[Browsable(false)]
		public bool CalculateOnBarCloseConfigurable
		{
			get { return calculateOnBarCloseConfigurable; }
			set { calculateOnBarCloseConfigurable = value; }
		}

		[Browsable(false)]
		[XmlIgnore]
		internal UltraGridCell Cell
		{
			get { return cell; }
			set { cell = value; }
		}

		/// <summary>
		/// Sets the cell properties of a cell if filter conditions are met.
		/// </summary>
		[Description("Sets the cell properties of a cell if filter conditions are met.")]
		[Category("Special")]
		[Editor(typeof(CollectionsEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("Cell conditions")]
		public CellConditionCollection CellConditions
		{ get { return cellConditions; } }

		internal string CellConditionText
		{
			get { return cellConditionText; } 
			set { cellConditionText = value; }
		}
		
		/// <summary>
		/// Applies the first matching cell condition's colours and text. Returns true only when a
		/// condition matched. MinValue (loading) and MaxValue (no value) are never matched.
		/// </summary>
		internal bool CheckCellConditions()
		{
			bool changed = false;

			if (CellConditions.Count > 0 && Cell != null)
			{
				if (Value != double.MinValue && Value != double.MaxValue)
				{
					foreach (CellCondition cellCondition in CellConditions)
					{
						bool condition =
							(cellCondition.Condition == Condition.Equals && Math.Abs(Value - cellCondition.Value) <= double.Epsilon)
							|| (cellCondition.Condition == Condition.NotEqual && Math.Abs(Value - cellCondition.Value) > double.Epsilon)
							|| (cellCondition.Condition == Condition.Greater && Value > cellCondition.Value + double.Epsilon)
							|| (cellCondition.Condition == Condition.GreaterEqual && Value >= cellCondition.Value - double.Epsilon)
							|| (cellCondition.Condition == Condition.Less && Value < cellCondition.Value - double.Epsilon)
							|| (cellCondition.Condition == Condition.LessEqual && Value <= cellCondition.Value + double.Epsilon)
							|| (cellCondition.Condition == Condition.CrossAbove && lastCellConditionValue != double.MinValue && lastCellConditionValue <= cellCondition.Value + double.Epsilon && Value > cellCondition.Value + double.Epsilon)
							|| (cellCondition.Condition == Condition.CrossBelow && lastCellConditionValue != double.MinValue && lastCellConditionValue >= cellCondition.Value - double.Epsilon && Value < cellCondition.Value - double.Epsilon);

						if (condition)
						{
							Cell.Appearance.BackColor = cellCondition.BackColor == Color.Empty ? BackColor : cellCondition.BackColor;
							Cell.Appearance.ForeColor = cellCondition.ForeColor == Color.Empty ? ForeColor : cellCondition.ForeColor;
							
							CellConditionText = cellCondition.Text;							
							
							changed = true;
							break;
						}
					}
				}

				// With no match the cell returns to the column's own colours, but only when they
				// differ, to avoid needless appearance writes.
				if (!changed)
				{
					if (BackColor != Cell.Appearance.BackColor || ForeColor != Cell.Appearance.ForeColor)
					{
						Cell.Appearance.BackColor = BackColor == Color.Empty ? BackColor : BackColor;
				        Cell.Appearance.ForeColor = ForeColor == Color.Empty ? ForeColor : ForeColor;
					}
				}
			}

			// Updated even when no conditions or cell exist, so a later cross test compares with
			// the real previous value.
			lastCellConditionValue = Value;
			return changed;
		}
		
		/// <summary>
		/// Returns true when any filter condition matches. MaxValue is not excluded here, unlike in
		/// cell conditions.
		/// </summary>
		internal bool CheckFilterConditions()
		{
			bool isInFilter = false;

			if (FilterConditions.Count > 0 && Cell != null && Value != double.MinValue)
			{
				foreach (FilterCondition filterCondition in FilterConditions)
				{
					bool condition =
						   (filterCondition.Condition == Condition.Equals && Math.Abs(Value - filterCondition.Value) <= double.Epsilon)
						|| (filterCondition.Condition == Condition.NotEqual && Math.Abs(Value - filterCondition.Value) > double.Epsilon)
						|| (filterCondition.Condition == Condition.Greater && Value > filterCondition.Value + double.Epsilon)
						|| (filterCondition.Condition == Condition.GreaterEqual && Value >= filterCondition.Value - double.Epsilon)
						|| (filterCondition.Condition == Condition.Less && Value < filterCondition.Value - double.Epsilon)
						|| (filterCondition.Condition == Condition.LessEqual && Value <= filterCondition.Value + double.Epsilon)
						|| (filterCondition.Condition == Condition.CrossAbove && lastFilterConditionValue != double.MinValue && lastFilterConditionValue <= filterCondition.Value + double.Epsilon && Value > filterCondition.Value + double.Epsilon)
 						|| (filterCondition.Condition == Condition.CrossBelow && lastFilterConditionValue != double.MinValue && lastFilterConditionValue >= filterCondition.Value - double.Epsilon && Value < filterCondition.Value - double.Epsilon);
						 
					if (condition)
					{
						isInFilter = true;
						break;
					}
				}
			}
						
			lastFilterConditionValue = Value;
			return isInFilter;
		}
		
		/// <summary>
		/// Clears the output window. This method is thread-safe.
		/// </summary>
		public void ClearOutputWindow()
		{
			Gui.Globals.OutputWindow.Clear();
		}

		public virtual object Clone()
		{
			// The type is resolved again through Globals.Assemblies rather than taken from
			// GetType(). If it is not found there, Clone returns null.
			Type type = Globals.Assemblies.GetType(GetType().FullName);
			
			if (type == null)
				return null;
			
			ColumnBase column = null;
			
			try
			{
				column = (ColumnBase)type.Assembly.CreateInstance(type.FullName);
			} catch(Exception ex)
			{
				LogAndPrint("Unable to create instance of market analyzer column '" + GetType().FullName + "'. Most likely the implementation no longer exists, or there is no default constructor defined, or the default constructor does not work correctly: " + (ex.InnerException != null ? ex.InnerException.ToString() : ex.ToString()), LogLevel.Alert);
				return null;
			}
			
			if (column == null)
				return null;	
				
			// A non-null table marks this column as a clone. Each property written below is
			// recorded here so SetUp() can write it again once Initialize() has run.
			column.afterInitialize	= new Hashtable();
			column.BoardControl		= BoardControl;
			column.DataType			= DataType;
			column.DataSeriesConfigurable = DataSeriesConfigurable;
			column.Instrument		= Instrument;
			column.Name				= Name;

			// Properties are copied by reflection under these rules: only readable ones with a
			// writable match on the clone, skipping Name, DataSeriesName, ValueSet and TextSet,
			// and skipping any marked Browsable(false) on the clone's side.
			foreach (PropertyInfo propertyInfo in GetType().GetProperties())
			{
				if (!propertyInfo.CanRead) continue;
				if (propertyInfo.Name == "DataSeriesName") continue;
				if (propertyInfo.Name == "Name") continue;
				if (propertyInfo.Name == "ValueSet") continue;
				if (propertyInfo.Name == "TextSet") continue;
				
				PropertyInfo writeProp = null;
				
				foreach (PropertyInfo propertyInfo2 in column.GetType().GetProperties())
				{
					if (!propertyInfo2.CanWrite) continue;
					if (propertyInfo2.Name == propertyInfo.Name) writeProp = propertyInfo2;
				}

				// no write method has been defined for this property
				if (writeProp == null) continue;
				
				Attribute attribute = Attribute.GetCustomAttribute(writeProp, typeof(BrowsableAttribute), false);

				// This will be null if the class containing the attribute is not found
				if ( attribute != null ) 
				{ 
					// Skip non-browsable properties
					if ( ! ((BrowsableAttribute)attribute).Browsable ) continue;
				}
				
				try
				{
					// for indicator columns, special treatment (indicator and indicator type are the same)
					if (GetType() != typeof(IndicatorColumn) || propertyInfo.Name != "IndicatorType")
					{
						if (GetType() == typeof(IndicatorColumn) && propertyInfo.Name == "Indicator")
						{
							((IndicatorColumn)this).Indicator.CalculateOnBarClose = CalculateOnBarClose;
							((IndicatorColumn)this).Indicator.MaximumBarsLookBack = MaximumBarsLookBack;
							IndicatorBase indicator = (IndicatorBase)((IndicatorColumn)this).Indicator.Clone();
							if (indicator != null)
								writeProp.SetValue(column, indicator, null);
						}
						else
						{
							// save the final value to the clone, after SetUp() has been called
							object o = propertyInfo.GetValue(this, null);	
							writeProp.SetValue(column, o, null);	
							// Hashtable.Add throws on a duplicate key. The catch below then logs
							// the failure for that property.
							column.afterInitialize.Add(writeProp, o);	
						}
					}
				}
				catch (Exception ex)
				{
					LogAndPrint("Failed to set property '" + propertyInfo.Name + "' for market analyzer column '" + ToString() + "': " + ex.Message, LogLevel.Error);
				}
			}
			
			// DataSeriesName is excluded from the reflection loop and is set here, after the
			// indicator exists on the clone. The cloned indicator is then bound to the source's
			// first bars period and instrument.
			if (column is IndicatorColumn)
			{
				((IndicatorColumn)column).DataSeriesName	= ((IndicatorColumn)this).DataSeriesName;
				((IndicatorColumn)column).Indicator.SetBarsPeriodInstrument(((IndicatorColumn)this).Indicator.BarsPeriods[0], ((IndicatorColumn)this).Indicator.Instruments[0]);
				((IndicatorColumn)column).Name	= Name;
			}
			
			// Condition collections are cleared and filled with clones of each item, so editing a
			// condition on one column does not change the other.
			column.AlertConditions.Clear();
			foreach (AlertCondition alertCondition in AlertConditions)
				column.AlertConditions.Add((AlertCondition)alertCondition.Clone());
			
			column.CellConditions.Clear();
			foreach (CellCondition cellCondition in CellConditions)
				column.CellConditions.Add((CellCondition)cellCondition.Clone());
			
			column.FilterConditions.Clear();
			foreach (FilterCondition filterCondition in FilterConditions)
				column.FilterConditions.Add((FilterCondition)filterCondition.Clone());
			
			return column;
		}

		/// <summary>
		/// A price series of the input (close price of bar, or the selected plot line).
		/// </summary>
		protected IDataSeries Close
		{
			get { return close; }
		}

		/// <summary>
		/// Column type.
		/// </summary>
		[Description("Column type.")]
		[Category("General")]
		[DisplayName("Type")]
		[RefreshProperties(RefreshProperties.All)]
		public ColumnType ColumnType
		{
			get { return columnType; }
			set { columnType = value; }
		}

		/// <summary>
		/// Returns the number of bars that meet the condition in the specified period.
		/// </summary>
		/// <param name="condition">DataSeries condition that needs to be valid to count the event.</param>
		/// <param name="period">The look back period. Must be greater/equal 0.</param>
		protected int CountIf(DataSeries.Condition condition, int period)
		{	
			// Scans up to period bars ending at the current bar, moving Bars.CurrentBar so the
			// condition sees each bar. CurrentBar is always restored, even on throw. Period 0
			// returns 0.
			if (period < 0)
				throw new Exception("'period' parameter on 'CountIf' method must be greater/equal 0'");
			
			Bars series		= Bars;
			int currentBar	= series.CurrentBar;
			int count		= 0;
			
			for (int x = 0; x < period; x++)
			{
				if (x > currentBar)
					break;
				
				series.CurrentBar = currentBar - x;

				try 
				{
					if (condition())
						count++;
				}
				catch (Exception e) 
				{
					series.CurrentBar = currentBar;
					throw new Exception("'CountIf' on bar " + (currentBar-x) + " threw exception: " + GetExceptionMessage(e));
				}
			}
			
			series.CurrentBar = currentBar;
			return count;
		}

		/// <summary>
		/// Checks if one price crosses over another price at a given point in time or look back period. 
		/// </summary>
		/// <param name="series1">The first data series to check.</param>
		/// <param name="series2">The second data series to check.</param>
		/// <param name="lookBackPeriod">The look back period. Must be greater/equal 0.</param>
		/// <returns></returns>
		protected bool CrossAbove(IDataSeries series1, IDataSeries series2, int lookBackPeriod)
		{	
			int mostRecentCross = -1;
			
			// Scans from now back to lastLookBack and returns true when the newest above-state was
			// preceded by a bar at or below. Example: values 5,3 against 4 at x 0,1 gives a cross.
			// The window is capped by CurrentBar and both series lengths.
			for (int x = 0, last = Math.Min(CurrentBar, Math.Min(series2.Count - 1, Math.Min(lookBackPeriod, series1.Count - 1))); x <= last; x++)
			{
				if (mostRecentCross < 0 && series1[x] > series2[x])
					mostRecentCross = x;
				else if (mostRecentCross >= 0 && series1[x] <= series2[x])
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Checks if one price crosses over a value at a given look back period. 
		/// </summary>
		/// <param name="series1">The first data series to check.</param>
		/// <param name="value">The value to check.</param>
		/// <param name="lookBackPeriod">The look back period. Must be greater/equal 0.</param>
		/// <returns></returns>
		protected bool CrossAbove(IDataSeries series1, double value, int lookBackPeriod)
		{
			int mostRecentCross = -1;
			for (int x = 0, last = Math.Min(CurrentBar, Math.Min(lookBackPeriod, series1.Count - 1)); x <= last; x++)
			{
				if (mostRecentCross < 0 && series1[x] > value)
					mostRecentCross = x;
				else if (mostRecentCross >= 0 && series1[x] <= value)
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Checks if a value crosses over another price a given point in time or look back period. 
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <param name="series2">The second data series to check.</param>
		/// <param name="lookBackPeriod">The look back period. Must be greater/equal 0.</param>
		/// <returns></returns>
		protected bool CrossAbove(double value, IDataSeries series2, int lookBackPeriod)
		{

			int mostRecentCross = -1;
			for (int x = 0, last = Math.Min(CurrentBar, Math.Min(series2.Count - 1, lookBackPeriod)); x <= last; x++)
			{
				if (mostRecentCross < 0 && value > series2[x])
					mostRecentCross = x;
				else if (mostRecentCross >= 0 && value <= series2[x])
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Checks if one price crosses under another price at a given point in time or look back period. 
		/// </summary>
		/// <param name="series1">The first data series to check.</param>
		/// <param name="series2">The second data series to check.</param>
		/// <param name="lookBackPeriod">The look back period. Must be greater/equal 0.</param>
		/// <returns></returns>
		protected bool CrossBelow(IDataSeries series1, IDataSeries series2, int lookBackPeriod)
		{
			int mostRecentCross = -1;
			for (int x = 0, last = Math.Min(CurrentBar, Math.Min(series2.Count - 1, Math.Min(lookBackPeriod, series1.Count - 1))); x <= last; x++)
			{
				if (mostRecentCross < 0 && series1[x] < series2[x])
					mostRecentCross = x;
				else if (mostRecentCross >= 0 && series1[x] >= series2[x])
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Checks if one price crosses under a value at a given point in time or look back period. 
		/// </summary>
		/// <param name="series1">The first data series to check.</param>
		/// <param name="value">The value to check.</param>
		/// <param name="lookBackPeriod">The look back period. Must be greater/equal 0.</param>
		/// <returns></returns>
		protected bool CrossBelow(IDataSeries series1, double value, int lookBackPeriod)
		{
			int mostRecentCross = -1;
			for (int x = 0, last = Math.Min(CurrentBar, Math.Min(lookBackPeriod, series1.Count - 1)); x <= last; x++)
			{
				if (mostRecentCross < 0 && series1[x] < value)
					mostRecentCross = x;
				else if (mostRecentCross >= 0 && series1[x] >= value)
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Checks if a value crosses under another price at a given point in time or look back period. 
		/// </summary>
		/// <param name="value">The first value to check.</param>
		/// <param name="series2">The second data series to check.</param>
		/// <param name="lookBackPeriod">The look back period. Must be greater/equal 0.</param>
		/// <returns></returns>
		protected bool CrossBelow(double value, IDataSeries series2, int lookBackPeriod)
		{

			int mostRecentCross = -1;
			for (int x = 0, last = Math.Min(CurrentBar, Math.Min(series2.Count - 1, lookBackPeriod)); x <= last; x++)
			{
				if (mostRecentCross < 0 && value < series2[x])
					mostRecentCross = x;
				else if (mostRecentCross >= 0 && value >= series2[x])
					return true;
			}
			
			return false;	
		}

		/// <summary>
		/// The current bar index of the data series.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public int CurrentBar
		{
			get
			{
				if (input.DataSeries == null)
					return -1;
				else
					return ((Bars)input.DataSeries).CurrentBar;
			}
		}

		/// <summary>
		/// When true, signifies a single column type in multi column mode.
		/// </summary>
		[Browsable(false)]
		public bool DataSeriesConfigurable
		{
			get { return dataSeriesConfigurable; }
			// A column that needs no bars can never be data-series configurable.
			set { dataSeriesConfigurable = RequiresBars ? value : false; }
		}

		/// <summary>
		/// The type of data stored per Bar/Cell. You can store either strings or doubles.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public Type DataType
		{
			get { return dataType; }
			set 
			{ 
				// Only string and double are accepted. Switching to string also turns off the
				// total row, which sums only doubles.
				if (value != typeof(double) && value != typeof(string))
					throw new Exception("MarketAnalyzer.DataType_set: market analyzer columns only support data types 'string' and 'double'");
				
				dataType = value; 

				if (value != typeof(double))
					ShowInTotalRow = false;
			}
		}

		[Browsable(false)]
		public string DataTypeSerializable
		{
			get { return DataType == typeof(string) ? "string" : "double"; }
			set { DataType = value == "string" ? typeof(string) : typeof(double); }
		}
		
		/// <summary>
		/// Performs cleanup of used resources.
		/// </summary>
		public virtual void Dispose()
		{
			// The lock makes Dispose run once even if called from several threads. Resetting Input
			// detaches all derived series from the disposed bars.
			lock (this)
			{
				if (disposed)
					return;

				disposed = true;
			}

			if (Bars != null)
				Bars.Dispose();

			Input = new DataSeriesHelper((IDataSeries)null);
		}
		
		[Browsable(false)]
		[XmlIgnore]
		public bool Disposed
		{
			get { return disposed; }
		}

		/// <summary>
		/// Returns true if the data is falling, otherwise false.
		/// </summary>
		public bool Falling(IDataSeries series)
		{
			return CurrentBar > 0 && series[0] < series[1];
		}

		/// <summary>
		/// Removes a row from the Market Analyzer grid display if filter conditions are met.
		/// </summary>
		[Description("Removes a row from the Market Analyzer grid display if filter conditions are met.")]
		[Category("Special")]
		[Editor(typeof(CollectionsEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("Filter conditions")]
		public FilterConditionCollection FilterConditions
		{ get { return filterConditions; } }

		/// <summary>
		/// Color for foreground.
		/// </summary>
		[Description("Color for foreground.")]
		[Category("General")]
		[DisplayName("Color for foreground")]
		[XmlIgnore]
		public Color ForeColor
		{
			get
			{
				if (foreColor == Color.Empty && boardControl != null)
					return boardControl.ForeColor;
				else
					return foreColor;
			}
			set
			{
				if (ForeColor != value)
				{
					if (value == Color.Empty)
					{
						if (boardControl == null)
							return;
						
						if (foreColor == boardControl.ForeColor)
							return;

						foreColor = boardControl.ForeColor;
					} else
						foreColor = value;
					
					if (Cell != null)
						Cell.Appearance.ForeColor = ForeColor;
				}
			}
		}
		
		[Browsable(false)]
		public string ForeColorSerialize
		{
			get { return SerializableColor.ToString(foreColor); }
			set { ForeColor = SerializableColor.FromString(value); }
		}

		/// <summary>
		/// Format value to # decimals. Note: Only applies to calculated, non-price values.
		/// </summary>
		[Description("Format value to # decimals. Note: Only applies to calculated, non-price values.")]
		[Category("General")]
		[DisplayName("Decimal places")]
		public int FormatDecimals
		{
			get { return formatDecimals; }
			set { formatDecimals = Math.Max(0, value); }
		}

		/// <summary>
		/// The default string representation, takes into account price formatting and calculation with FormatDecimals.
		/// </summary>
		/// <param name="value">The value to format into a proper string with FormatDecimals decimals.</param>
		/// <returns></returns>
		protected internal virtual string Format(double value)
		{
			// MaxValue shows as empty (no value) and MinValue as the loading text. Example:
			// 1.23456 with 2 decimals gives "1.23".
			if (value == double.MaxValue)
				return string.Empty;
			else if (value == double.MinValue)
				return loadingDataText;
			else
				return Math.Round(value, FormatDecimals).ToString();
		}

		public int GetBar(DateTime time)
		{
			// Converts a time to bars-ago, never below 0.
			return Math.Max(0, CurrentBar - Bars.GetBar(time));
		}
		
		private string GetExceptionMessage(Exception exp)
		{
			if (exp is ArgumentOutOfRangeException)
				return "You are accessing an index with a value that is invalid since its out of range. " +
						"I.E. accessing a series [barsAgo] with a value of 5 when there are only 4 bars on the chart.";
			else
				return exp.Message;
		}

		/// <summary>
		/// Gets an instrument object from a given name.
		/// </summary>
		protected Instrument GetInstrument(string instrumentName)
		{
			return Instrument.GetObject(instrumentName);
		}

		/// <summary>
		/// Get an instrument object from a given set of parameters.
		/// </summary>
		protected Instrument GetInstrument(string name, InstrumentType instrumentType, Exchange exchange, DateTime expiry, double strikePrice, Right right)
		{
			return Instrument.GetObject(name, instrumentType, exchange, expiry, strikePrice, right);
		}

		/// <summary>
		/// Returns the median value at a given point in time or look back period. 
		/// </summary>
		/// <param name="lookBackPeriod">The look back period. Must be greater/equal 0.</param>
		protected double GetMedian(IDataSeries series, int lookBackPeriod)
		{
			return DataSeries.GetMedian(series, Math.Min(CurrentBar, Math.Min(lookBackPeriod, series.Count - 1)));
		}
		
		public double GetValue(string column)
		{
			// Missing row, missing column or a string column all give 0, so callers cannot tell
			// these apart from a real 0.
			if (Row == null)
				return 0;
			
			ColumnBase colbase = Row[column];
			
			if (colbase == null)
				return 0;
			
			if (colbase.DataType != typeof(double))
				return 0;
				
			return colbase.Value;
		}
		
		public double GetValue(Instrument instrument, string column)
		{
			if (BoardControl != null && BoardControl.Rows != null)
			{
				ColumnBaseDictionary row = BoardControl.Rows[instrument];
				
				if (row == null)
					return 0;
				
				ColumnBase colbase = row[column];
				
				if (colbase != null)
				{
					if (colbase.DataType == typeof(double))
						return colbase.Value;
				}
				
				return 0;
			} else
				return 0;
		}

		public string GetText(string column)
		{
			if (Row == null)
				return string.Empty;
			
			ColumnBase colbase = Row[column];
			
			if (colbase == null)
				return string.Empty;
			
			if (colbase.DataType != typeof(string))
				return string.Empty;
				
			return colbase.Text;
		}
		
		public string GetText(Instrument instrument, string column)
		{
			if (BoardControl != null && BoardControl.Rows != null)
			{
				ColumnBaseDictionary row = BoardControl.Rows[instrument];
				
				if (row == null)
					return string.Empty;
				
				ColumnBase colbase = row[column];
				
				if (colbase != null)
				{
					if (colbase.DataType == typeof(string))
						return colbase.Text;
				}
				
				return string.Empty;
			} else
				return string.Empty;
		}
		
		/// <summary>
		/// A price series of the high price of each bar.
		/// </summary>
		protected IDataSeries High
		{
			get { return high; }
		}

		/// <summary>
		/// Returns the bar index with the highest value in the look back period. 
		/// </summary>
		/// <param name="period">The look back period. Must be greater/equal 0.</param>
		protected int HighestBar(IDataSeries series, int period)
		{	
			return DataSeries.HighestBar(series, Math.Min(CurrentBar, Math.Min(period, series.Count - 1)));
		}
		
		[XmlIgnore]
		[Browsable(false)]
		internal int HighLightSecondsRemaining 
		{ 
			get { return highLightSecondsRemaining; }
			set { highLightSecondsRemaining = value; }
		}

		/// <summary>
		/// True when the indicator is currently receiveing historical data.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public bool Historical
		{
			get { return historical; }
		}

		/// <summary>
		/// This method is used to initialize the indicator. It is only called once after construction, before any data is loaded.
		/// </summary>
		protected virtual void Initialize()
		{
		}

		/// <summary>
		/// An input helper that can hold either bar or custom series data (not derived from indicator).
		/// Note: The interface is also available for object created by class Indicator, but than 'Input' will be replaced with 'Inputs[]'.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries Input
		{
			get { return input; }
			set
			{
				// A helper object replaces input entirely, keeping its PriceType. Any other series
				// is wrapped by the existing helper. Either way all derived price series are
				// repointed to the same data.
				if (value as VolumeSeriesHelper != null || value as DataSeriesHelper != null)
					input = (DataSeriesHelper)value;
				else
					input.DataSeries = value;
				
				close.DataSeries	= high.DataSeries	= low.DataSeries	= median.DataSeries	= open.DataSeries	= typical.DataSeries	= weighted.DataSeries	= input.DataSeries;
				volume.DataSeries	= input.DataSeries is Bars ? (Bars)input.DataSeries : null;
				time.DataSeries		= input.DataSeries is Bars ? (Bars)input.DataSeries : null;
				// MaxValue means "no value", which Format shows as an empty cell until the new
				// input produces a value.
				Value = double.MaxValue;
				
				// column is an indicator column, so use DataSeries of the indicator
				if (Bars != null)
				{
					if (this is IndicatorColumn)
					{
						// The indicator must be SetUp() before its series names can be listed. If
						// the saved DataSeriesName no longer matches a series, it falls back to
						// the first series name.
						if(((IndicatorColumn)this).Indicator.Inputs[0] is DataSeriesHelper)			
							((DataSeriesHelper)((IndicatorColumn)this).Indicator.Inputs[0]).PriceType = input.PriceType;

						((IndicatorColumn)this).Indicator.SetUp();
						//need to go through names to find a match; names list may still fail to find
						//matching dataseries in InputInit
						bool isValidSeriesName = false;
						for( int i=0; i<IndicatorSeriesConverter.GetSeriesNames(((IndicatorColumn)this).Indicator).Count; i++ )
						{
							if((string)IndicatorSeriesConverter.GetSeriesNames(((IndicatorColumn)this).Indicator)[i] == ((IndicatorColumn)this).DataSeriesName)
							{
								((IndicatorColumn)this).DataSeriesName = ((IndicatorColumn)this).DataSeriesName; //it will match and properly assign the datasource when it gets set again
								isValidSeriesName = true;
								break;
							}
						}
						if(!isValidSeriesName)
							((IndicatorColumn)this).DataSeriesName = (string)IndicatorSeriesConverter.GetSeriesNames(((IndicatorColumn)this).Indicator)[0];
					}

					// Bars.MarketDataSubscribed is set only once bars exist.
					Bars.MarketDataSubscribed = true;
					
					if (LeadIndicator != null)
						LeadIndicator.BarsArray = new Bars[] { Bars };

					if (this is IndicatorColumn)
						((IndicatorColumn)this).Indicator.InputInitialize();
				}
			}
		}

		/// <summary>
		/// An input helper that can hold either bar or custom series data (not derived from indicator).
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public IDataSeries[] Inputs
		{
			get { return new IDataSeries[] { Input };}
		}
		
		/// <summary>
		/// Instrument object holding the instrument column data.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public Instrument Instrument
		{
			get { return instrument; }
			set { instrument = value; }
		}

		[XmlIgnore]
		[Browsable(false)]
		public virtual IndicatorBase LeadIndicator
		{
			get { return null; }
		}

		/// <summary>
		/// Logs a message for the name space of this class.
		/// </summary>
		/// <param name="message">The message</param>
		/// <param name="logLevel">The message's importance</param>
		public void Log(string message, LogLevel logLevel)
		{
			LogEventArgs.ProcessEventArgs(new LogEventArgs(message, logLevel, LogCategory.Default));
		}
		
		private void LogAndPrint(string message, LogLevel logLevel)
		{
			LogEventArgs.ProcessEventArgs(new LogEventArgs(message, logLevel, LogCategory.Default));
			Print(message);
		}

		/// <summary>
		/// A price series of the low price of each bar.
		/// </summary>
		protected IDataSeries Low
		{
			get { return low; }
		}

		/// <summary>
		/// Returns the bar index with the lowest value in the look back period.
		/// </summary>
		/// <param name="period">The look back period. Must be greater/equal 0.</param>
		protected int LowestBar(IDataSeries series, int period)
		{
			return DataSeries.LowestBar(series, Math.Min(CurrentBar, Math.Min(period, series.Count - 1)));
		}

		/// <summary>
		/// Checks for a look back period if a condition was terminating at a certain instance (i.e. useful to detect a cross).
		/// To call the method from within another class use it with the indexer provided by the DataSeries object.
		/// </summary>
		/// <param name="condition">DataSeries condition that needs to be valid to mark the event</param>
		/// <param name="instance">The one-based instance count (i.e if you want to capture the last time the condition occured instance must be one</param>
		/// <param name="lookBackPeriod">The number of bars back in the past to scan</param>
		/// <returns>The bar index in the past when the event happened. -1 if the event has not happened in the specified look back period</returns>
		protected int LRO(DataSeries.Condition condition, int instance, int lookBackPeriod)
		{
			if (lookBackPeriod < 0)
				throw new Exception("'lookBackPeriod' parameter on 'LRO' method must be greater/equal 0'");
			
			if (instance < 1)
				throw new Exception("'instance' parameter on 'LRO' method must be greater/equal 1'");
			
			Bars bars = Bars;
			int instanceCounter	= 0;
			int currentBar		= bars.CurrentBar;
			
			// Scans oldest first, so instance 1 is the earliest match in the window. Returns
			// bars-ago, or -1.
			for (int barsAgo = Math.Min(lookBackPeriod, currentBar); barsAgo >= 0; barsAgo--)
			{
				bars.CurrentBar = currentBar - barsAgo;
				
				try
				{
					if (condition())
						if (++instanceCounter >= instance)
						{
							bars.CurrentBar = currentBar;
							return barsAgo;
						}
				}
				catch (Exception e) 
				{
					bars.CurrentBar = currentBar;
					throw new Exception("'LRO' on bar " + (currentBar-barsAgo) + " threw exception: " + GetExceptionMessage(e));
				}
			}
				
			bars.CurrentBar = currentBar;
			return -1;
		}

		/// <summary>
		/// Subscribes (connect true) or unsubscribes this column's handlers on one connection. Only
		/// event kinds for which a subclass declares an On... method taking exactly that args type
		/// are wired. ColumnBase's own empty virtuals are excluded by DeclaringType, so a subclass
		/// must override to receive events.
		/// </summary>
		private void ManageHandlers(Connection connection, bool connect)
		{
			// Don't manage handlers for total row
			if (Instrument == null)
				throw new ArgumentNullException("Instrument");
			
			// The total row never receives live events. Note that boardControl must be non-null
			// here or this line throws.
			if (instrument == boardControl.totalRowInstrument)
				return;
			
			if (connect)
			{
				// ConnectionLost still counts as connected, so handlers stay wired while the
				// connection tries to recover.
				if (connection.Status == ConnectionStatus.Connected || connection.Status == ConnectionStatus.ConnectionLost)
				{
					if (Array.IndexOf(connection.InstrumentTypes, instrument.MasterInstrument.InstrumentType) >= 0)
					{
						foreach (MethodInfo methodInfo in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
						{
							ParameterInfo[] parameters = methodInfo.GetParameters();
							
							if (methodInfo.Name.Length < 2) continue;
							if (methodInfo.Name.Substring(0, 2) != "On") continue;
							if (parameters.Length > 1) continue;
							if (methodInfo.DeclaringType == typeof(ColumnBase)) continue;
							
							// fundamental data events
							if (fundamentalDataConnection == null && Array.IndexOf(connection.Features, Feature.FundamentalData) >= 0)
								if (parameters.Length == 1 && parameters[0].ParameterType == typeof(FundamentalDataEventArgs))
								{
									fundamentalDataConnection = connection;
									FundamentalData stream = connection.FundamentalDataStreams[Instrument];
									stream.FundamentalDataItem += new FundamentalDataItemEventHandler(this.Process);
								}
							
							// market data events
							if (marketDataConnection == null && Array.IndexOf(connection.Features, Feature.MarketData) >= 0)
								if (parameters.Length == 1 && parameters[0].ParameterType == typeof(MarketDataEventArgs))
								{
									marketDataConnection = connection;
									MarketData stream = connection.MarketDataStreams[Instrument];
									stream.MarketDataItem += new MarketDataItemEventHandler(this.Process);
									
									// Replays the stream's current snapshot so the column has
									// values at once instead of waiting for the next tick.
									if (stream.Ask          != null) Process(this, stream.Ask);
									if (stream.Bid          != null) Process(this, stream.Bid);
									if (stream.DailyHigh    != null) Process(this, stream.DailyHigh);
									if (stream.DailyLow     != null) Process(this, stream.DailyLow);
									if (stream.DailyVolume  != null) Process(this, stream.DailyVolume);
									if (stream.Last         != null) Process(this, stream.Last);
									if (stream.LastClose    != null) Process(this, stream.LastClose);
									if (stream.Opening      != null) Process(this, stream.Opening);
								}
							
							// market depth events
							if (marketDepthConnection == null && Array.IndexOf(connection.Features, Feature.MarketDepth) >= 0)
								if (parameters.Length == 1 && parameters[0].ParameterType == typeof(MarketDepthEventArgs))
								{
									marketDepthConnection = connection;
									MarketDepth stream = connection.MarketDepthStreams[Instrument];
									stream.MarketDepthItem += new MarketDepthItemEventHandler(this.Process);
								}
						}
					}

					if (connection.Accounts.Count == 0)
						return;
					
					lock (connection.Accounts)
					{
						foreach (Account account in connection.Accounts)
						{
							//add to list of subscribed accounts
							lock (subscribedAccounts) {
								// subscribedAccounts stops a second connect pass from attaching
								// the same handlers twice, which would deliver each event twice.
								if (subscribedAccounts.Contains(account))
									continue;
								else
									subscribedAccounts.Add(account);
							}
							
							foreach (MethodInfo methodInfo in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
							{
								ParameterInfo[] parameters = methodInfo.GetParameters();
								
								if (methodInfo.Name.Length < 2) continue;
								if (methodInfo.Name.Substring(0, 2) != "On") continue;
								if (parameters.Length > 1) continue;
								if (methodInfo.DeclaringType == typeof(ColumnBase)) continue;

								if (parameters.Length == 1 && parameters[0].ParameterType == typeof(AccountUpdateEventArgs))
									account.AccountUpdate += new AccountUpdateEventHandler(this.Process);

								if (parameters.Length == 1 && parameters[0].ParameterType == typeof(ExecutionUpdateEventArgs))
								{
									account.Execution += new ExecutionUpdateEventHandler(this.Process);
									
									// Existing executions, orders and positions for this
									// instrument are replayed as Insert or status events, so the
									// column starts from the current account state.
									lock (account.Executions)
									{
										foreach (Execution execution in account.Executions)
											if (execution.Instrument.Id == Instrument.id)
											{
												ExecutionUpdateEventArgs args = new ExecutionUpdateEventArgs(account.Connection, ErrorCode.NoError, string.Empty, Operation.Insert, execution.ExecutionId, account, execution.Instrument, execution.Exchange, execution.Time, execution.MarketPosition,  execution.OrderId, execution.Quantity, execution.Price, false);
												args.execution = execution;
												this.Process(this, args);
											}
									}
								}

								if (parameters.Length == 1 && parameters[0].ParameterType == typeof(OrderStatusEventArgs))
								{
									account.OrderStatus += new OrderStatusEventHandler(this.Process);
									
									lock (account.Orders)
									{
										foreach (Order order in account.Orders)
											if (order.Instrument.Id == Instrument.id)
												this.Process(this, new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, order.OrderState, order.Time));
									}
								}
								
								if (parameters.Length == 1 && parameters[0].ParameterType == typeof(PositionUpdateEventArgs))
								{
									account.PositionUpdate += new PositionUpdateEventHandler(this.Process);
									
									lock (account.Positions)
									{
										foreach (Position position in account.Positions)
											if (position.Instrument.Id == Instrument.id)
											{
												PositionUpdateEventArgs args = new PositionUpdateEventArgs(account.Connection, ErrorCode.NoError, string.Empty, Operation.Insert, account, position.Instrument, position.MarketPosition, position.Quantity, position.Currency, position.AvgPrice);
												args.position = position;
												this.Process(this, args);
											}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// make a list of all the unique accounts before removing events
				ArrayList accountList = new ArrayList();
				
				foreach (MethodInfo methodInfo in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
				{
					ParameterInfo[] parameters = methodInfo.GetParameters();
					
					if (methodInfo.Name.Length < 2) continue;
					if (methodInfo.Name.Substring(0, 2) != "On") continue;
					if (parameters.Length > 1) continue;
					if (methodInfo.DeclaringType == typeof(ColumnBase)) continue;
					
					// Clears barUpdateEventHandler on each matching method pass during disconnect.
					if (barUpdateEventHandler != null)
						barUpdateEventHandler = null;

					// fundamental data events
					if (fundamentalDataConnection == connection && parameters.Length == 1 && parameters[0].ParameterType == typeof(FundamentalDataEventArgs))
					{
						fundamentalDataConnection.FundamentalDataStreams[Instrument].FundamentalDataItem -= new FundamentalDataItemEventHandler(this.Process);
						fundamentalDataConnection = null;
					}

					// market data events
					if (marketDataConnection == connection && parameters.Length == 1 && parameters[0].ParameterType == typeof(MarketDataEventArgs))
					{
						marketDataConnection.MarketDataStreams[Instrument].MarketDataItem -= new MarketDataItemEventHandler(this.Process);
						marketDataConnection = null;
					}

					// market depth events
					if (marketDepthConnection == connection && parameters.Length == 1 && parameters[0].ParameterType == typeof(MarketDepthEventArgs))
					{
						marketDepthConnection.MarketDepthStreams[Instrument].MarketDepthItem -= new MarketDepthItemEventHandler(this.Process);
						marketDepthConnection = null;
					}

					// events that require account (i.e. account/positions/orders)
					lock (subscribedAccounts)
					foreach (Account account in subscribedAccounts)
					{
						if (account.Connection != connection)
							continue;
						
						if (parameters.Length == 1 && parameters[0].ParameterType == typeof(AccountUpdateEventArgs))
							account.AccountUpdate -= new AccountUpdateEventHandler(this.Process);
						
						if (parameters.Length == 1 && parameters[0].ParameterType == typeof(ExecutionUpdateEventArgs))
							account.Execution -= new ExecutionUpdateEventHandler(this.Process);
						
						if (parameters.Length == 1 && parameters[0].ParameterType == typeof(OrderStatusEventArgs))
							account.OrderStatus -= new OrderStatusEventHandler(this.Process);
						
						if (parameters.Length == 1 && parameters[0].ParameterType == typeof(PositionUpdateEventArgs))
							account.PositionUpdate -= new PositionUpdateEventHandler(this.Process);
						
						if (!accountList.Contains(account)) accountList.Add(account);
					}
				}
				
				// remove all the unique accounts from the subscribed account list that use this connection
				lock (subscribedAccounts) {
					foreach (Account account in accountList)
						subscribedAccounts.Remove(account);
				}
			}
		}

		/// <summary>
		/// Max # of bars used for calculating an indicator's value. The TwoHundredFiftySix setting is the most memory friendly.
		/// </summary>
		[Description("Max # of bars used for calculating an indicator's value. The TwoHundredFiftySix setting is the most memory friendly.")]
		[Category("General")]
		[DisplayName("Maximum bars look back")]
		public virtual MaximumBarsLookBack MaximumBarsLookBack
		{
			get { return maximumBarsLookBack; }
			set { maximumBarsLookBack = value; }
		}

		/// <summary>
		/// A price series of the median price of each bar ((high+low) / 2).
		/// </summary>
		protected IDataSeries Median
		{
			get { return median; }
		}

		/// <summary>
		/// Checks for a look back period if a condition was terminating at a certain instance (i.e. useful to detect a cross).
		/// To call the method from within another class use it with the indexer provided by the DataSeries object.
		/// </summary>
		/// <param name="condition">DataSeries condition that needs to be valid to mark the event</param>
		/// <param name="instance">The one-based instance count (i.e if you want to capture the last time the condition occured instance must be one</param>
		/// <param name="lookBackPeriod">The number of bars back in the past to scan</param>
		/// <returns>The bar index in the past when the event happened. -1 if the event has not happened in the specified look back period</returns>
		protected int MRO(DataSeries.Condition condition, int instance, int lookBackPeriod)
		{
			if (lookBackPeriod < 0)
				throw new Exception("'lookBackPeriod' parameter on 'MRO' method must be greater/equal 0'");
			
			if (instance < 1)
				throw new Exception("'instance' parameter on 'MRO' method must be greater/equal 1'");
			
			Bars bars = Bars;
			int instanceCounter	= 0;
			int currentBar		= bars.CurrentBar;
			
			// Scans newest first, so instance 1 is the most recent match. The window is capped by
			// CurrentBar.
			for (int barsAgo = 0; barsAgo <= lookBackPeriod; barsAgo++)
			{
				if (barsAgo > currentBar)
					break;
				
				bars.CurrentBar = currentBar - barsAgo;
				
				try
				{
					if (condition())
						if (++instanceCounter >= instance)
						{
							bars.CurrentBar = currentBar;
							return barsAgo;
						}
				}
				catch (Exception e) 
				{
					bars.CurrentBar = currentBar;
					throw new Exception("'MRO' on bar " + (currentBar-barsAgo) + " threw exception: " + GetExceptionMessage(e));
				}
			}
				
			bars.CurrentBar = currentBar;
			return -1;
		}

		/// <summary>
		/// Label of the column.
		/// </summary>
		[Category("General")]
		[DisplayName("Label")]
		public string Name
		{
			get
			{
				lock (this)
				{
					// Computed lazily on first read and cached. The lock keeps two threads from
					// computing it at once.
					if (name.Length == 0)
						if (GetType() == typeof(IndicatorColumn))
							name = ((IndicatorColumn)this).Indicator.ToString();
						else if(GetType().GetCustomAttributes(typeof(DisplayNameAttribute), false).Length > 0)
						{
							DisplayNameAttribute attr = (DisplayNameAttribute)GetType().GetCustomAttributes(typeof(DisplayNameAttribute), false)[0];
							name = attr.Name;
						}
						else
							name = GetType().Name;
				}

				return name;
			}
			set
			{
				// Blank, whitespace-only or null names are ignored, so the cached default stays.
				if (value != null && value.Trim().Length != 0 && value != name)
					name = value;
			}
		}

		internal string OldText
		{
			get { return oldText; }
			set { oldText = value; }
		}

		internal double OldValue
		{
			get { return oldVal; }
			set { oldVal = value; }
		}

		/// <summary>
		/// Sent when a position or account update occurs.
		/// </summary>
		/// <param name="e">Argument containing information about the message received from the vendor.</param>
		/// <remarks>AccountUpdateEvent is thread-safe and asynchronous. If the method requires use of other market analyzer methods use 'Globals.SynchronizeInvoke.AsyncInvoke()'.</remarks>		
		protected virtual void OnAccountUpdate(AccountUpdateEventArgs e) {}

		/// <summary>
		/// Event called when indicator is calculated on the end of the bar (or on every incoming tick when 'CalculateOnBarClose' is set to false).
		/// </summary>
		/// <remarks>OnBarUpdate is thread-safe and synchronous. If the method requires asynchronous execution use 'Globals.SynchronizeInvoke.AsyncInvoke()'.</remarks>		
		protected virtual void OnBarUpdate() {}

		/// <summary>
		/// Sent when the vendor connection status changes.
		/// </summary>
		/// <param name="e">Argument containing information about the connection status changes coming from the vendor interface.</param>
		/// <remarks>OnConnectionStatus is thread-safe and asynchronous. If the method requires use of other market analyzer methods use 'Globals.SynchronizeInvoke.AsyncInvoke()'.</remarks>		
		protected virtual void OnConnectionStatus(ConnectionStatusEventArgs e) {}

		/// <summary>
		/// Sent when an order execution is reported for an instrument/account. Executions happen whenever an order or parts of an order are filled. An order can be filled in one or several executions (orders and executions have a one to many relationship). Use the ExecutionUpdateEventArgs parameters to retrieve additional information about the execution itself.
		/// </summary>
		/// <param name="e">Argument containing information about the execution message received from the vendor.</param>
		/// <remarks>ExecutionUpdateEvent is thread-safe and asynchronous. If the method requires use of other market analyzer methods use 'Globals.SynchronizeInvoke.AsyncInvoke()'.</remarks>		
		protected virtual void OnExecutionUpdate(ExecutionUpdateEventArgs e) {}

		/// <summary>
		/// Sent when fundamental data becomes available for an instrument/account.
		/// </summary>
		/// <param name="e">Argument containing information about the fundamental data message received from the vendor.</param>
		/// <remarks>FundamentalDataEvent is thread-safe and asynchronous. If the method requires use of other market analyzer methods use 'Globals.SynchronizeInvoke.AsyncInvoke()'.</remarks>		
		protected virtual void OnFundamentalData(FundamentalDataEventArgs e) {}

		/// <summary>
		/// Sent when ask, bid, last price and/or volume information is available for an instrument/account.
		/// </summary>
		/// <param name="e">Argument containing information about the market message received from the vendor.</param>
		/// <remarks>MarketDataEvent is thread-safe and asynchronous. If the method requires use of other market analyzer methods use 'Globals.SynchronizeInvoke.AsyncInvoke()'.</remarks>		
		protected virtual void OnMarketData(MarketDataEventArgs e) {}

		/// <summary>
		/// Sent when an update on market depth (bid and ask quote stack) is available for an instrument/account.
		/// </summary>
		/// <param name="e">Argument containing information about the market depth message received from the vendor.</param>
		/// <remarks>MarketDepthEvent is thread-safe and asynchronous. If the method requires use of other market analyzer methods use 'Globals.SynchronizeInvoke.AsyncInvoke()'.</remarks>		
		protected virtual void OnMarketDepth(MarketDepthEventArgs e) {}

		/// <summary>
		/// Sent when an order status update is available for an instrument/account.
		/// </summary>
		/// <param name="e">Argument containing information about the execution message received from the vendor.</param>
		/// <remarks>OrderStatusEvent is thread-safe and asynchronous. If the method requires use of other market analyzer methods use 'Globals.SynchronizeInvoke.AsyncInvoke()'.</remarks>		
		protected virtual void OnOrderStatus(OrderStatusEventArgs e) {}

		/// <summary>
		/// Sent when a position update is available for an instrument/account. Use the PositionUpdateEventArgs parameters to retrieve additional information about the position update itself.
		/// </summary>
		/// <param name="e">Argument containing information about the position update message received from the vendor.</param>
		/// <remarks>PositionUpdateEvent is thread-safe and asynchronous. If the method requires use of other market analyzer methods use 'Globals.SynchronizeInvoke.AsyncInvoke()'.</remarks>		
		protected virtual void OnPositionUpdate(PositionUpdateEventArgs e) {}

		/// <summary>
		/// A price series of the open price of each bar.
		/// </summary>
		protected IDataSeries Open
		{
			get { return open; }
		}

		public Period Period
		{
			get { return period; }
			set { period = value; }
		}

		/// <summary>
		/// Method that will run a *.wav file given a path to the file.
		/// </summary>
		/// <param name="file">Path to the *.wav file to play.</param>
		public void PlaySound(string file)
		{
			if (!Historical)
				Gui.Globals.PlaySound(file);
		}
		
		/// <summary>
		/// The price type of a bar that is used for the indicator's calculations.
		/// </summary>
		[Description("The price type of a bar that is used for the indicator's calculations.")]
		[Category("Indicator")]
		[DisplayName("Price type")]
		public PriceType PriceType
		{
			get { return input.PriceType; }
			set { input.PriceType = value; }
		}
		
		/// <summary>
		/// Writes a stock boolean to the output window. This method is thread-safe.
		/// </summary>
		/// <param name="value">The value to print</param>
		public void Print(bool value)
		{
			Print(value.ToString());
		}

		/// <summary>
		/// Writes a stock dateTime to the output window. This method is thread-safe.
		/// </summary>
		/// <param name="value">The value to print</param>
		public void Print(DateTime value)
		{
			Print(value.ToString());
		}

		/// <summary>
		/// Writes a stock double to the output window. This method is thread-safe.
		/// </summary>
		/// <param name="value">The value to print</param>
		public void Print(double value)
		{
			Print(value.ToString());
		}

		/// <summary>
		/// Writes a stock int to the output window. This method is thread-safe.
		/// </summary>
		/// <param name="value">The value to print</param>
		public void Print(int value)
		{
			Print(value.ToString());
		}

		/// <summary>
		/// Writes a string to the output window. This method is thread-safe.
		/// </summary>
		/// <param name="message">The message written to the output</param>
		public void Print(string message)
		{
			OutputEventArgs.ProcessEventArgs(new OutputEventArgs(message + "\r\n"));
		}

		private void Process(object sender, AccountUpdateEventArgs e)
		{
			// After one handler failure this column drops all further events of every kind.
			if (hadException)
				return; 

			// Any live event marks the column as non-historical, which enables Alert and
			// PlaySound.
			historical = false;

			try
			{
				OnAccountUpdate(e);
			} catch (Exception ex) 
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnAccountUpdate' method for Market Analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
			}
		}
		
		internal void Process(object sender, BarUpdateEventArgs e)
		{
			if (hadException || Bars == null)
				return;

			if (Bars == e.Bars)
			{
				historical = false;
			
				int currentBar = Bars.CurrentBar;
				// With CalculateOnBarClose the last bar in Bars is still forming, so the loop
				// stops one short of Count and resumes one past lastBarProcessed. Without it the
				// last processed bar is run again, so each tick recalculates the open bar.
				// Example: Count 10, lastBarProcessed 7, close mode runs bars 8; tick mode runs
				// bars 7, 8 and 9.
				int start = Math.Max(0, lastBarProcessed + (CalculateOnBarClose ? 1 : 0));
				
				for (int barIndex = start; barIndex < (Bars.Count - (CalculateOnBarClose ? 1 : 0)); barIndex++)
				{
					// Once any handler has thrown, the column stops processing for good;
					// hadException is never cleared in this class.
					if (hadException) return;
						
					// lastBarProcessed moves before OnBarUpdate runs, so a bar whose handler
					// throws is not retried. CurrentBar is put back after the loop so callers see
					// the index they had before.
					Bars.CurrentBar = lastBarProcessed = barIndex;
					
					try
					{
						OnBarUpdate();
					} catch (Exception ex) 
					{
						hadException = true;
						LogAndPrint("Failed to call 'OnBarUpdate' method for market analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
					}
				}

				Bars.CurrentBar = currentBar;
			}
		}

		private void Process(object sender, ConnectionStatusEventArgs e)
				{
			// Connection status arrives on another thread. The work is marshalled through
			// SynchronizeInvoke before handlers are touched.
			Globals.SynchronizeInvoke.AsyncInvoke(new Connection.WorkerArgs1(ProcessConnectionStatusNow), new object[]{e});
		}
		
		private void ProcessConnectionStatusNow(object o)
		{
			ConnectionStatusEventArgs e = (ConnectionStatusEventArgs)o;
			// Only a Connecting-to-Connected change re-runs handler management for all
			// connections. A Disconnected event first releases that connection, then re-runs all
			// so another connection can take over features it held.
			if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
			{
				lock (Globals.Connections)
					foreach (Connection connection in Globals.Connections)
						ManageHandlers(connection, Running);
				
				if (Bars != null)
					Bars.MarketDataSubscribed = true;
			}
			else if (e.Status == ConnectionStatus.Disconnected)
			{
				ManageHandlers(e.Connection, false);
			
				lock (Globals.Connections)
					foreach (Connection c in Globals.Connections)
						ManageHandlers(c, Running);
			}
			
			try
			{
				OnConnectionStatus(e);
			} catch (Exception ex) 
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnConnectionStatus' method for Market Analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
			}
			
		}

		private void Process(object sender, ExecutionUpdateEventArgs e)
		{
			// Account events are per account, not per instrument, so events for other instruments
			// are filtered out here.
			if (hadException || e.Instrument.FullName != this.Instrument.FullName)
				return;
			
			historical = false;
			
			try
			{
				OnExecutionUpdate(e);
			} catch (Exception ex) 
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnExecutionUpdate' method for Market Analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
			}
		}

		private void Process(object sender, FundamentalDataEventArgs e)
		{
			if (hadException)
				return;
			
			historical = false;
			
			try
			{
				OnFundamentalData(e);
			} catch (Exception ex) 
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnFundamentalData' method for Market Analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
			}
		}

		private void Process(object sender, MarketDataEventArgs e)
		{
			if (hadException)
				return;
			
			historical = false;
			
			try
			{
				OnMarketData(e);
			} catch (Exception ex) 
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnMarketData' method for Market Analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
			}
		}

		private void Process(object sender, MarketDepthEventArgs e)
		{
			if (hadException)
				return;
			
			historical = false;
			
			try
			{
				OnMarketDepth(e);
			} catch (Exception ex) 
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnMarketDepth' method for Market Analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
			}
		}

		private void Process(object sender, OrderStatusEventArgs e)
		{
			if (hadException || e.Order.Instrument.FullName != this.Instrument.FullName)
				return;
			
			historical = false;
			
			try
			{
				OnOrderStatus(e);
			} catch (Exception ex) 
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnOrderStatus' method for Market Analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
			}
		}

		private void Process(object sender, PositionUpdateEventArgs e)
		{
			if (hadException || e.Instrument.FullName != this.Instrument.FullName)
				return;
			
			historical = false; 
			
			try
			{
				OnPositionUpdate(e);
			}
			catch (Exception ex) 
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnPositionUpdate' method for Market Analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
			}
		}
		
		[XmlIgnore]
		[Browsable(false)]
		public double RelativeColumnWidth
		{
			get { return relativeColumnWidth; }
			set { relativeColumnWidth = Math.Max(0, value); }
		}
		
		/// <summary>
		/// When false, signifies that a column does not require any minute or tick data. This
		/// can eliminate a dependency on CPU on-each-tick processing.
		/// </summary>
		[Browsable(false)]
		public bool RequiresBars
		{
			get { return requiresBars; }
			set 
			{ 
				requiresBars = value;
				
				if (!requiresBars)
					DataSeriesConfigurable = false;
			}
		}

		/// <summary>
		/// Resets all alerts so they can fire again.
		/// </summary>
		public void ResetAlert(string id)
		{
			if (Instrument == null)
				return;
			
			Globals.Alerts.Reset(id + Instrument.Id);
		}
		
		/// <summary>
		/// Resets all alerts so they can fire again.
		/// </summary>
		public void ResetAlerts()
		{
			Globals.Alerts.Clear();
		}
		
		/// <summary>
		/// Returns true if the data is rising, otherwise false.
		/// </summary>
		public bool Rising(IDataSeries series)
		{
			return CurrentBar > 0 && series[0] > series[1];
		}
		
		[XmlIgnore]
		[Browsable(false)]
		internal ColumnBaseDictionary Row
		{
			get { return row; }
			set { row = value; }
		}

		/// <summary>
		/// Returns true if the column is currently running, otherwise false.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public bool Running
		{
			get { return running; }
			set
			{
				if (disposed)
					return;

				if (Running == value)
					return;

				running = value;
				
				// SetUp runs before any event wiring, so Initialize() is done before the first
				// event arrives.
				if (Running)
					SetUp();

				// The total row column never subscribes to connection status.
				if (instrument == boardControl.totalRowInstrument) return;
					
				if (Running)
					Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(Process);
				else
				{
					// On stop, the status handler is removed first so a status event cannot rewire
					// handlers while they are being released.
					Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(Process);
				}

				// On start the connections already connected are wired too, not only those that
				// connect later.
				lock (Globals.Connections)
					foreach (Connection connection in Globals.Connections)
						ManageHandlers(connection, Running);
			}
		}

		/// <summary>
		/// Method that handles construction of a class. This method is called only once.
		/// </summary>
		public virtual void SetUp()
		{
			// Guards so Initialize() and the afterInitialize replay run at most once per instance,
			// even if Running toggles again.
			if (setup == true)
				return;

			setup = true;

			try
			{
				Initialize();
			} catch (Exception ex) 
			{
				hadException = true;
				LogAndPrint("Failed to call method 'Initialize' method for Market Analyzer column '" + this.Name + "': " + GetExceptionMessage(ex), LogLevel.Error);
			}
			
			// apply all the auxiliary properties that the user has changed
			if (afterInitialize != null)
				foreach (DictionaryEntry entry in afterInitialize) 
				{
					try 
					{
						((PropertyInfo)entry.Key).SetValue(this, entry.Value, null);
					} catch (Exception ex)
					{
						hadException = true;
						LogAndPrint("Error on getting/setting property '" + ((PropertyInfo)entry.Key).Name + "' for Market Analyzer column '" + Name + "': " + ex.Message, LogLevel.Error);
					}
				}
		}

		[Description("Show in Total row")]
		[Category("General")]
		[DisplayName("Show in Total row")]
		public bool ShowInTotalRow
		{
			get { return showInTotalRow; }
			set { showInTotalRow = DataType == typeof(double) ? value : false; }
		}
		
		/// <summary>
		/// Returns the slope of the linear regression line for a time interval. 
		/// </summary>
		/// <param name="startBarsAgo">The starting point for the linear slope interval. Must be greater/equal than endBarsAgo.</param>
		/// <param name="endBarsAgo">The ending point for the linear slope interval. Must be greater/equal than 0.</param>
		public double Slope(IDataSeries series, int startBarsAgo, int endBarsAgo)
		{	
			if (startBarsAgo < endBarsAgo)
				throw new Exception("Slope() method 'startBarsAgo' parameter can't be less than 'endBarsAgo' parameter");
			
			// Equal start and end would divide by zero, so 0 is returned. Start is clamped to the
			// available bars. Example: series[0]=10, series[4]=6 gives (10-6)/4=1.
			if (startBarsAgo < 0 || endBarsAgo < 0 || startBarsAgo == endBarsAgo)
				return 0;
			
			if (CurrentBar < startBarsAgo)
				startBarsAgo = CurrentBar;
			
			return (series[endBarsAgo] - series[startBarsAgo]) / (startBarsAgo - endBarsAgo);
		}

		[Browsable(false)]
		[XmlIgnore]
		public string Text
		{
			get { return text; }
			set { 
				// An identical text does not set TextSet, so unchanged text causes no cell update.
				if (text == value) return; 
				text = value; 
				TextSet = true;
			}
		}
		
		[XmlIgnore]
		[Browsable(false)]
		internal bool TextSet
		{
			get { return textSet; }
			set { textSet = value; }
		}
		
		[XmlIgnore]
		[Browsable(false)]
		public virtual double TickSize
		{
			get
			{
				// 0.01 is the fallback when there is no instrument.
				return Instrument != null ? Instrument.MasterInstrument.TickSize : 0.01;
			}
		}
		
		/// <summary>
		/// A ITimeSeries containing the time.
		/// </summary>
		protected ITimeSeries Time
		{
			get { return time; }
		}
		
		public int ToDay(DateTime time)
		{
			// Packs a date as yyyymmdd. Example: 2024-03-05 gives 20240305.
			return time.Year * 100 * 100 + time.Month * 100 + time.Day;
		}
		
		public int ToDay(int year, int month, int day)
		{
			return year * 100 * 100 + month * 100 + day;
		}

		public override string ToString()
		{
			return Name;
		}
		
		public int ToTime(DateTime time)
		{
			// Packs a time as hhmmss. Example: 9:05:07 gives 90507.
			return time.Hour * 100 * 100 + time.Minute * 100 + time.Second;
		}
		
		public int ToTime(int hour, int minute, int second)
		{
			return hour * 100 * 100 + minute * 100 + second;
		}
				
		/// <summary>
		/// A price series of the typical price of each bar ((high + low + close) / 3).
		/// </summary>
		protected IDataSeries Typical
		{
			get { return typical; }
		}
		
		[Browsable(false)]
		[XmlIgnore]
		public double Value
		{
			get { return val; }
			set 
			{ 
				// ValueSet is raised only on a real change. Setting the same value again still
				// re-evaluates alerts and updates lastAlertValue.
				if (val != value) 
					ValueSet = true;
				
				val = value;
					
				// boardControl must be set before Value is assigned, or this line throws. MaxValue
				// (no value) never alerts.
				if (boardControl.AlertsEnabled && AlertConditions.Count > 0 && Value != double.MaxValue)
				{
					foreach (AlertCondition alertCondition in AlertConditions)
					{
						// Equality uses a double.Epsilon tolerance, which is effectively exact
						// comparison. Cross conditions need a previous value, so the first value
						// after MinValue never fires a cross. Only the first matching condition
						// fires.
						bool condition =
							(alertCondition.Condition == Condition.Equals && Math.Abs(Value - alertCondition.Value) <= double.Epsilon)
							|| (alertCondition.Condition == Condition.NotEqual && Math.Abs(Value - alertCondition.Value) > double.Epsilon)
							|| (alertCondition.Condition == Condition.Greater && Value > alertCondition.Value + double.Epsilon)
							|| (alertCondition.Condition == Condition.GreaterEqual && Value >= alertCondition.Value - double.Epsilon)
							|| (alertCondition.Condition == Condition.Less && Value < alertCondition.Value - double.Epsilon)
							|| (alertCondition.Condition == Condition.LessEqual && Value <= alertCondition.Value + double.Epsilon)
							|| (alertCondition.Condition == Condition.CrossAbove && lastAlertValue != double.MinValue && lastAlertValue <= alertCondition.Value + double.Epsilon && Value > alertCondition.Value + double.Epsilon)
							|| (alertCondition.Condition == Condition.CrossBelow && lastAlertValue != double.MinValue && lastAlertValue >= alertCondition.Value - double.Epsilon && Value < alertCondition.Value - double.Epsilon);

						if (condition)
						{
							Alert(alertCondition.Id, alertCondition.Priority, alertCondition.Message, alertCondition.SoundLocation, alertCondition.RearmSeconds, alertCondition.BackColor, alertCondition.ForeColor);
							break;
						}
					}
				}
				
				// Stored even when alerts are off, so a cross is judged against the last assigned
				// value.
				lastAlertValue = value;
			}
		}
		
		[Browsable(false)]
		[XmlIgnore]
		internal bool ValueSet
		{
			get { return valueSet; }
			set { valueSet = value; }
		}
		
		/// <summary>
		/// A price series of the weighted price of each bar ((high + low + 2 * close) / 4).
		/// </summary>
		protected IDataSeries Weighted
		{
			get { return weighted; }
		}
		
		/// <summary>
		/// An ISeries containing the volume.
		/// </summary>
		protected IDataSeries Volume
		{
			get { return volume; }
		}
		
		internal class Comparer : IComparer
		{
			public int Compare(object x, object y)
			{
				// Orders columns by Period.
				return ((ColumnBase)x).Period.CompareTo(((ColumnBase)y).Period);
			}
		}
	}
}
