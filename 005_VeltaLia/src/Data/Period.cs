/*
 * Describes how a data series is built: period type and value, a second value, market data type, a
 * base period type and value, and point-and-figure price and reversal settings, with the integer
 * setters clamped to at least 1. Clone, CompareTo, Equals, GetHashCode and Key each combine the
 * same eight settings, so a setting added to the class has to be added to all of them. Two
 * TypeConverters feed property grids: one lists BarsType.Supported and converts through each
 * type's display name, the other offers a fixed list of eight types converted by enum name.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.IO.Compression;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Defines time based price graph configurations in addition to base bars information 
	/// </summary>
	public class Period : ICloneable, IComparable
	{
		#region Variables
		/// <summary>
		/// Keeps the enum's default value unless set; no initializer or constructor assigns it.
		/// </summary>
		private PointAndFigurePriceType		pointAndFigurePriceType;
		#endregion

		#region Properties
		/// <summary>
		/// The base period type.
		/// </summary>
		[Description("The base period type used.")]
		[TypeConverter(typeof(UsingTypeConverter))]
		[Gui.Design.DisplayName("\r\rBase period type")]
		[RefreshProperties(RefreshProperties.All)]
		public PeriodType BasePeriodType { get { return basePeriodType; } set { basePeriodType= value; } }
		
		/// <summary>
		/// The base period value.
		/// </summary>
		[Description("The base period value.")]
		[Gui.Design.DisplayName("\r\rBase period value")]
		[RefreshProperties(RefreshProperties.All)]
		public int BasePeriodValue { get { return basePeriodVal; } set { basePeriodVal= Math.Max(1, value); } }
		#endregion
		
		#region ICloneable methods
		/// <summary>
		/// Creates an exact copy of this instance
		/// </summary>
		public object Clone() 
		{ 
			// Copies through the three-argument constructor and then the setters, so the copy
			// meets the same market data type assertion and clamping as a new instance.
			return new Period(Id, Value, MarketDataType)
			{ 
				BasePeriodType = BasePeriodType, 
				BasePeriodValue = BasePeriodValue,
				PointAndFigurePriceType = PointAndFigurePriceType, 
				ReversalType = ReversalType,
				Value2 = Value2
			};
		}
		#endregion

		#region IComparable methods
		/// <summary>
		/// Compares another Period instance to this one
		/// </summary>
		/// <returns>0 -> Is equal </returns>
		/// <returns>-1 -> Is smaller </returns>
		/// <returns>1 -> Is larger </returns>
		public int CompareTo(object obj)
		{ 
			// Orders periods by a fixed priority and returns the first nonzero comparison: Id,
			// Value, Value2, MarketDataType, PointAndFigurePriceType, ReversalType,
			// BasePeriodType, then BasePeriodValue. A 5 minute period thus sorts before a 10
			// minute period whatever the later settings. The argument is cast, so it must be a
			// Period.
			Period period= (Period) obj;
			int ret= 0;
			if ((ret= Id.CompareTo(period.Id)) != 0) return ret;
			if ((ret= Value.CompareTo(period.Value)) != 0) return ret;
			if ((ret= Value2.CompareTo(period.Value2)) != 0) return ret;
			if ((ret= MarketDataType.CompareTo(period.MarketDataType)) != 0) return ret;
			if ((ret= PointAndFigurePriceType.CompareTo(period.PointAndFigurePriceType)) != 0) return ret;
			if ((ret= ReversalType.CompareTo(period.ReversalType)) != 0) return ret;
			if ((ret= BasePeriodType.CompareTo(period.BasePeriodType)) != 0) return ret;
			if ((ret= BasePeriodValue.CompareTo(period.BasePeriodValue)) != 0) return ret;
			return 0;
		}
		#endregion

		#region Other methods

		public override bool Equals(object obj)
		{
			Period period = (Period) obj;
			// Compares the same eight settings as CompareTo, so Equals is true exactly when
			// CompareTo returns 0.
			return		Id == period.Id 
				&&	MarketDataType == period.MarketDataType 
				&& PointAndFigurePriceType == period.PointAndFigurePriceType
				&& ReversalType == period.ReversalType
				&& BasePeriodType == period.BasePeriodType
				&& BasePeriodValue == period.BasePeriodValue
				&& Value == period.Value
				&& Value2 == period.Value2;
		}

		public override int GetHashCode()
		{
			// The hash is built from the same field values that Equals compares, so two equal
			// periods always land in the same hash bucket.
			unchecked
			{
				int hash = id.GetHashCode();
				// Multiplying by 31 before each addition makes field order matter, so swapping
				// Value and Value2 usually changes the hash; unchecked lets the product wrap
				// instead of throwing.
				hash = hash * 31 + marketDataType.GetHashCode();
				hash = hash * 31 + pointAndFigurePriceType.GetHashCode();
				hash = hash * 31 + reversalType.GetHashCode();
				hash = hash * 31 + basePeriodType.GetHashCode();
				hash = hash * 31 + basePeriodVal;
				hash = hash * 31 + val;
				hash = hash * 31 + val2;
				return hash;
			}
		}

		/// <summary>
		/// The period type of the data series.
		/// </summary>
		[Description("The period type of the Data Series.")]
		[RefreshProperties(RefreshProperties.All)]
		[Gui.Design.DisplayName("\r\r\rType")]
		[TypeConverter(typeof(PeriodTypeConverter))]
		public PeriodType 		Id			{ get { return id; } set { id = value; } }
		
		/// <summary>
		/// The market data type used as input
		/// </summary>
		[Description("The type of market data used to drive the Data Series.")]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(MarketDataTypeConverter))]
		[Gui.Design.DisplayName("\r\r\rPrice based on")]		
		public MarketDataType 	MarketDataType	{ get { return marketDataType; } set { marketDataType = value; } }
		/// <summary>
		/// Returns the combined properties of this instance as a string
		/// </summary>
		internal string Key
		{
			// Joins the eight settings with hyphens in a fixed order before Gui.Globals.ToFileName
			// handles the string; a 5 minute Last period with default base settings starts as
			// Minute-5-1-Last-Minute-1-.
			get { return Gui.Globals.ToFileName(Id.ToString() + "-" + val + "-" + val2 + "-" + marketDataType + "-" + basePeriodType + "-" + basePeriodVal + "-" + pointAndFigurePriceType +"-" + reversalType); }
		}
		
		//backing fields
		private int						val						= 1;
		/// <summary>
		/// Integer settings start at 1, the same lower bound their setters enforce.
		/// </summary>
		private int						val2					= 1;
		private int						basePeriodVal			= 1;
		private MarketDataType			marketDataType			= MarketDataType.Last;
		private PeriodType				basePeriodType			= PeriodType.Minute;
		/// <summary>
		/// A default Period is therefore a 1 minute period on Last prices with a 1 minute base and
		/// Tick reversal.
		/// </summary>
		private PeriodType				id						= PeriodType.Minute;
		private ReversalType			reversalType			= ReversalType.Tick;
		#endregion
		
		#region Constructor
		/// <summary>
		/// Leaves every field at its initializer value.
		/// </summary>
		public Period() {}
		/// <summary>
		/// Constructor
		/// </summary>
		public Period(PeriodType periodTypeId, int periodValue, MarketDataType marketDataType) 
		{ 
			// The assertion accepts only Last, Ask and Bid as market data types.
			System.Diagnostics.Trace.Assert(marketDataType == MarketDataType.Last || marketDataType == MarketDataType.Ask || marketDataType == MarketDataType.Bid, "Cbi.Period.ctor: only market data types bid/ask/last are supported");
			id 						= periodTypeId;
			this.marketDataType		= marketDataType;
			// periodValue is stored as given, without the Math.Max clamp the Value setter applies.
			val						= periodValue;
		}

		/// <summary>
		/// The price type used for PointAndFigure bar generation.
		/// </summary>
		[Gui.Design.DisplayName("\rPrice")]
		[Description("The price type used for Data Series calculations.")]
		[RefreshProperties(RefreshProperties.All)]		
		public PointAndFigurePriceType PointAndFigurePriceType { get { return pointAndFigurePriceType; } set { pointAndFigurePriceType = value; } }
		
		/// <summary>
		/// The type of reversal calculation used. Default value is Tick.
		/// </summary>
		[Gui.Design.DisplayName("\rReversal type")]
		[Description("The type of reversal calculation used.")]
		[RefreshProperties(RefreshProperties.All)]		
		public ReversalType	ReversalType		{ get { return reversalType; } set { reversalType = value; } }
		
		/// <summary>
		/// Returns the display string of this instance as given by its bars type
		/// </summary>
		public override string ToString()
		{
			// The text comes from the BarsType returned for this period, so it follows the period
			// type.
			return BarsType.GetInstance(this).ToString(this);
		}
		
		/// <summary>
		/// The value of the data series.
		/// </summary>
		[Gui.Design.DisplayName("\r\rValue")]
		[Description("Data Series value.")]
		[RefreshProperties(RefreshProperties.All)]		
		public int Value { get { return val; } set { val = Math.Max(1, value); } }
		/// <summary>
		/// The second value of the data series.
		/// </summary>
		[Gui.Design.DisplayName("\r\rValue2")]
		[Description("Data Series value.")]
		[RefreshProperties(RefreshProperties.All)]
		public int Value2	{ get { return val2; } set { val2 = Math.Max(1, value); } }
		#endregion
	}

	#region PeriodTypeConverter class
	/// <summary>
	/// Defines a type converter for PeriodTypes used for PropertyGrid components
	/// </summary>
	public class PeriodTypeConverter : TypeConverter
	{
		#region Variables
		/// <summary>
		/// Filled once per converter from BarsType.Supported and offered as the drop-down values.
		/// </summary>
		ArrayList periodTypes= new ArrayList();
		#endregion
		#region Constructor
		public PeriodTypeConverter() : base()
		{
			foreach (PeriodType periodType in BarsType.Supported)
				periodTypes.Add(periodType);
		}
		#endregion
		#region CanConvertFrom
		/// <summary>
		/// Strings are accepted as input, and PeriodType is reported as a target type.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			else return base.CanConvertFrom(context, sourceType);
		}
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType == typeof(PeriodType))
				return true;
			else return base.CanConvertTo(context, destType);
		}
		#endregion
		
		#region ConvertFrom
		/// <summary>
		/// Matches the string against the display name of a probe Period built for each supported
		/// type with value 1 on Last prices; an unmatched string falls through to the base
		/// conversion.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string)
				foreach(PeriodType periodType in BarsType.Supported)
					if (BarsType.GetInstance(new Period(periodType, 1, MarketDataType.Last)).DisplayName == (string)value)
						return periodType;
			return base.ConvertFrom(context, culture, value);
		}
		
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			// Produces the display name for any destination type from the same probe Period as
			// ConvertFrom, so the two directions match.
			if (value is PeriodType)
				return BarsType.GetInstance(new Period((PeriodType)value, 1, MarketDataType.Last)).DisplayName;
			else return base.ConvertTo(context, culture, value, destType);
		}
		#endregion
		
		#region GetStandardValues
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Exclusive standard values limit the grid to the listed types instead of free text.
			return true;
		}
		
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Without a context no value list is offered.
			if (context == null)
				return null;
			return new TypeConverter.StandardValuesCollection(periodTypes); 
		}
		#endregion
		
		#region Comparer class
		/// <summary>
		/// Defines a simple comparer for enumerations
		/// </summary>
		private class Comparer : IComparer
		{
			public int Compare(object x, object y)
			{
				// Orders period types by their underlying enum values.
				return ((PeriodType)x).CompareTo((PeriodType)y);
			}
		}
		#endregion
	}
	#endregion
	
	#region UsingTypeConverter class
	/// <summary>
	/// Defines a type converter for PeriodTypes used for PropertyGrid components
	/// </summary>
	public class UsingTypeConverter : TypeConverter
	{
		#region Variables
		ArrayList periodTypes= new ArrayList();
		#endregion
		#region Constructor
		/// <summary>
		/// A fixed list of eight base period types for BasePeriodType, independent of
		/// BarsType.Supported.
		/// </summary>
		public UsingTypeConverter() : base()
		{
			periodTypes.Add(PeriodType.Tick);
			periodTypes.Add(PeriodType.Volume);
			periodTypes.Add(PeriodType.Second);
			periodTypes.Add(PeriodType.Minute);
			periodTypes.Add(PeriodType.Day);
			periodTypes.Add(PeriodType.Week);
			periodTypes.Add(PeriodType.Month);
			periodTypes.Add(PeriodType.Year);
		}
		#endregion
		#region CanConvertFrom
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			else return base.CanConvertFrom(context, sourceType);
		}
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType == typeof(PeriodType))
				return true;
			else return base.CanConvertTo(context, destType);
		}
		#endregion
		
		#region ConvertFrom
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// Strings are parsed as PeriodType member names; Enum.Parse throws ArgumentException
			// for a name that is not a member.
			if (value is string)
				return Enum.Parse(typeof(PeriodType), (string)value);
			return base.ConvertFrom(context, culture, value);
		}
		
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			if (value is PeriodType)
				value.ToString();
			return base.ConvertTo(context, culture, value, destType);
		}
		#endregion
		
		#region GetStandardValues
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}
		
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// As in PeriodTypeConverter, a missing context yields no list.
			if (context == null)
				return null;
			return new TypeConverter.StandardValuesCollection(periodTypes); 
		}
		#endregion
		
		#region Comparer class
		/// <summary>
		/// Defines a simple comparer for enumerations
		/// </summary>
		private class Comparer : IComparer
		{
			public int Compare(object x, object y)
			{
				// Sorts by underlying enum value, the same rule as the comparer in
				// PeriodTypeConverter.
				return ((PeriodType)x).CompareTo((PeriodType)y);
			}
		}
		#endregion
	}
	#endregion
}
