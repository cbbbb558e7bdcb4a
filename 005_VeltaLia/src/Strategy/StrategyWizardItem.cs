namespace VeltaLia.Strategy;

#region Using declarations
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
#endregion

/// <summary>
/// Represents an item in the strategy wizard component.
/// </summary>
[TypeConverter(typeof(StrategyWizardItemConverter))]
public class StrategyWizardItem
{
	#region Properties
	/// <summary>
	/// Gets or sets the display name of the wizard item.
	/// </summary>
	/// <value>The display name of the wizard item.</value>
	public string DisplayName 
	{ 
		// When no display name has been given, the member name is shown instead.
		get
		{
			if (displayName.Length > 0)
				return displayName;
			else
				return memberName;
		}
		set 
		{ 
			displayName = value; 
		}
	}
	
	[XmlIgnore]
	internal Hashtable InputParameters
	{
		get { return inputParameters; }
		set { inputParameters = value; }
	}

	internal static bool IsUserVariable(string name)
	{
		// This matches Variable0 through Variable9 without regard to case.
		for (int i = 0; i < 10; i++)
			if (name.ToUpper() == "Variable".ToUpper() + i)
				return true;
		
		return false;
	}
	
	/// <summary>
	/// Gets the strategy intellisense code for the wizard item.
	/// </summary>
	/// <returns>The strategy intellisense code for the wizard item.</returns>
	internal string GetCode()
	{ 
		return GetCode(true, true, true);
	}
	
	/// <summary>
	/// Gets the strategy intellisense code for the wizard item.
	/// </summary>
	/// <returns>The strategy intellisense code for the wizard item.</returns>
	internal string GetCode(bool dataPoint, bool invariantCulture, bool includePlot)
	{
		// An item that is not set always yields "0", so enclosing expressions stay valid.
		if (!IsSet) return "0";
		
		bool firstParameter = true;
		string code = String.Empty;	
		
		#region Series
		if (MemberName == "Close" || MemberName == "High" || MemberName == "DefaultInput" || MemberName == "Low" || MemberName == "Median" || MemberName == "Open" || MemberName == "Typical" || MemberName == "Weighted")
		{
			if (dataPoint && Parameters.IndexOf("\tbarsAgo") >= 0)
			{
				code = MemberName + "[" + Values[Parameters.IndexOf("\tbarsAgo")] + "]";
				
				// An offset of "0" adds nothing. Any other offset requires an offsetType entry,
				// since Values is indexed by its position without a check. For example, barsAgo 1,
				// offset 0.02 and Percent give "(Close[1]) * (1 + 0.02)"; offset 2 and Ticks give
				// "Close[1] + 2 * TickSize".
				if (Parameters.IndexOf("\toffset") >= 0 && Values[Parameters.IndexOf("\toffset")] != "0")
				{
					if (Values[Parameters.IndexOf("\toffsetType")] == "VeltaLia.Strategy.CalculationMode.Percent")
						code = "(" + code + ") * (1 + " + Values[Parameters.IndexOf("\toffset")] + ")";
					else if (Values[Parameters.IndexOf("\toffsetType")] == "VeltaLia.Strategy.CalculationMode.Price")
						code += " + " + Values[Parameters.IndexOf("\toffset")];
					// This is a separate if, not an else-if, so Ticks is tested even after Percent
					// or Price has matched. The three mode strings are mutually exclusive, so at
					// most one term is appended.
					if (Values[Parameters.IndexOf("\toffsetType")] == "VeltaLia.Strategy.CalculationMode.Ticks")
						code += " + " + Values[Parameters.IndexOf("\toffset")] + " * TickSize";
				}
			}
			else
				code = MemberName;
		}
		#endregion
		#region Special
		else if (MemberName == "Position.AvgPrice" || MemberName == "GetCurrentAsk" || MemberName == "GetCurrentBid")
		{
			code = MemberName;
			
			if (IsMethod)
				code += "()";
				
			if (Parameters.IndexOf("\toffset") >= 0 && Values[Parameters.IndexOf("\toffset")] != "0")
			{
				if (Values[Parameters.IndexOf("\toffsetType")] == "VeltaLia.Strategy.CalculationMode.Percent")
					code = "(" + code + ") * (1 + " + Values[Parameters.IndexOf("\toffset")] + ")";
				else if (Values[Parameters.IndexOf("\toffsetType")] == "VeltaLia.Strategy.CalculationMode.Price")
					code += " + " + Values[Parameters.IndexOf("\toffset")];
				if (Values[Parameters.IndexOf("\toffsetType")] == "VeltaLia.Strategy.CalculationMode.Ticks")
					code += " + " + Values[Parameters.IndexOf("\toffset")] + " * TickSize";
			}
		}
		else if (MemberName == "Time")
			code = MemberName + (Parameters.IndexOf("\tbarsAgo") >= 0 ? "[" + Values[Parameters.IndexOf("\tbarsAgo")] + "]" : String.Empty);
		else if (MemberName == "Volume")
		{
			code = MemberName + (Parameters.IndexOf("\tbarsAgo") >= 0 ? "[" + Values[Parameters.IndexOf("\tbarsAgo")] + "]" : String.Empty);
			
			if (Parameters.IndexOf("\tmultiplier") >= 0 && Values[Parameters.IndexOf("\tmultiplier")] != "0")
				code += " * " + Values[Parameters.IndexOf("\tmultiplier")];
		}
		#endregion
		#region Date and time values
		else if (DisplayName == "Time value")
		{
			// Values is expected to hold "HHmmss", for example "093000", which produces "9, 30,
			// 0". Any other format throws FormatException.
			DateTime time = DateTime.ParseExact(Values[Parameters.IndexOf("Value")], "HHmmss", Globals.CurrentCulture);
			code = time.Hour.ToString() + ", " + time.Minute + ", " + time.Second;
		}
		else if (DisplayName == "Date value")
		{
			// Values is expected to hold "yyyyMMdd", for example "20240105", which produces the
			// argument list "2024, 1, 5".
			DateTime date = DateTime.ParseExact(Values[Parameters.IndexOf("Value")], "yyyyMMdd", Globals.CurrentCulture);
			code = date.Year.ToString() + ", " + date.Month + ", " + date.Day;
		}
		#endregion
		#region General methods
		else if (MemberName == "GetRealizedProfitLoss")
			code = "Performance.AllTrades.TradesPerformance." + Values[Parameters.IndexOf("Type")].Replace("VeltaLia.Strategy.PerformanceUnit.", String.Empty) + ".CumProfit";
		else if (MemberName == "GetUnrealizedProfitLoss")
			code = "Position.GetProfitLoss(Close[0], " + Values[Parameters.IndexOf("Type")].Replace("VeltaLia.Strategy.", String.Empty) + ")";
		#endregion
		else if (InputParameters.Contains(MemberName))
		{
			// An int input parameter is cast to double when this item is not int, which prevents
			// integer arithmetic in the generated expression.
			if (!IsInt && (Type)InputParameters[MemberName] == typeof(int))
				code = "((double) " + MemberName + ")";
			else
				code = MemberName;
		}
		else if (IsUserVariable(MemberName))
			code = MemberName;
		else
		{
			// Numeric constants created by the converter keep their number in MemberName and are
			// not methods, so this yields the bare number.
			code = (MemberName.Length > 0 ? MemberName : String.Empty) + (IsMethod ? "(" : String.Empty);
			
			// For display, an invariant-culture number is rewritten in the current culture, so 1.5
			// may show as "1,5". Double is tried first. The int fallback runs only if the double
			// parse fails, and text that is not a number is left unchanged.
			if (!invariantCulture)
			{
				try { code = Convert.ToDouble(code, CultureInfo.InvariantCulture).ToString(Globals.CurrentCulture); }
				catch
				{
					try { code = Convert.ToInt32(code, CultureInfo.InvariantCulture).ToString(Globals.CurrentCulture); }
					catch {}
				}
			}

			for (int i = 0; i < Parameters.Count; i++)
			{
				// Indicator items drop plot, barsAgo, plotOnChart and offset parameters from the
				// argument list, because they are applied after the call as a plot member, an
				// indexer and an offset term. An inputSeries parameter equal to DefaultInput is
				// dropped for every item so the call falls back to the default series.
				if ((!IsIndicator || Parameters[i] != "\tplot" && Parameters[i] != "\tbarsAgo" && Parameters[i] != "\tplotOnChart" && Parameters[i] != "\toffset" && Parameters[i] != "\toffsetType") && (Parameters[i] != "\tinputSeries" || Values[i] != "DefaultInput"))
				{
					if (!firstParameter)
						code += ", ";
					
					if (Values[i] == "True")
						code += "true";
					else if (Values[i] == "False")
						code += "false";
					else
						code += Values[i];

					firstParameter = false;
				}
			}
				 
			code += IsMethod ? ")" : String.Empty;

			if (IsIndicator)
			{
				// A plot member is appended only when the chosen plot differs from the quoted
				// member name. The value is stored with quotes, so the first and last characters
				// are stripped, and "\"Upper\"" becomes ".Upper".
				if (includePlot && Parameters.Contains("\tplot") && Values[Parameters.IndexOf("\tplot")] != "\"" + MemberName + "\"")
				{
					string plotCode = Values[Parameters.IndexOf("\tplot")];
					plotCode = plotCode.Substring(1, plotCode.Length - 2);
					code += "." + plotCode;
				}
			}
							
			// The indexer is applied after the plot member, so the bar lookup selects a value of
			// the chosen plot, as in "Bollinger(2, 14).Upper[0]".
			if (dataPoint && IsIndicator && Parameters.IndexOf("\tbarsAgo") >= 0)
			{
				code += "[" + Values[Parameters.IndexOf("\tbarsAgo")] + "]";

				if (Parameters.IndexOf("\toffset") >= 0 && Values[Parameters.IndexOf("\toffset")] != "0")
				{
					if (Values[Parameters.IndexOf("\toffsetType")] == "VeltaLia.Strategy.CalculationMode.Percent")
						code = "(" + code + ") * (1 + " + Values[Parameters.IndexOf("\toffset")] + ")";
					else if (Values[Parameters.IndexOf("\toffsetType")] == "VeltaLia.Strategy.CalculationMode.Price")
						code += " + " + Values[Parameters.IndexOf("\toffset")];

					if (Values[Parameters.IndexOf("\toffsetType")] == "VeltaLia.Strategy.CalculationMode.Ticks")
						code += " + " + Values[Parameters.IndexOf("\toffset")] + " * TickSize";
				}
			}
		}

		return code;
	}
		
	/// <summary>
	/// Returns true if the item represents an indicator.
	/// </summary>
	/// <value>True if the item represents an indicator.</value>
	public bool IsIndicator 
	{ 
		get{ return isIndicator; }
		set { isIndicator = value; }
	}
	
	/// <summary>
	/// Returns true if the item represents an int.
	/// </summary>
	/// <value>True if the item represents an int.</value>
	public bool IsInt
	{ 
		get{ return isInt; }
		set { isInt = value; }
	}

	/// <summary>
	/// Returns true if the item represents a method.
	/// </summary>
	/// <value>True if the item represents a method.</value>
	public bool IsMethod
	{ 
		get{ return isMethod; }
		set { isMethod = value; }
	}

	/// <summary>
	/// Returns true if the item has been set.
	/// </summary>
	/// <value>True if the item has been set.</value>
	public bool IsSet 
	{ 
		get{ return isSet; }
		set { isSet = value; }
	}
	
	[XmlIgnore]
	internal MemberInfo MemberInfo
	{ 
		get{ return memberInfo; }
		set 
		{ 
			memberInfo = value; 
			
			// Each method parameter name is capitalised to form its key, for example "period"
			// becomes "Period". Parameters, Values, ParameterTypes, TypeConverters and WizardItems
			// stay index-aligned. New parameters append an entry to each list, and existing ones
			// keep their value while their type is refreshed.
			if (memberInfo is MethodInfo)
			{
				foreach (ParameterInfo param in ((MethodInfo) memberInfo).GetParameters())
				{
					string paramName = char.ToUpper(param.Name[0]) + param.Name.Substring(1);
					
					if (!Parameters.Contains(paramName))
					{
						Parameters.Add(paramName);
						Values.Add(String.Empty);
						StrategyWizardItem item = new StrategyWizardItem();
						// Only numeric parameters get an item that is not set with a name. All
						// other parameters get a default item, which is set.
						if (param.ParameterType == typeof(double) || param.ParameterType == typeof(int))
						{
							item.IsSet = false;
							item.MemberName = param.Name;
							item.IsInt = param.ParameterType == typeof(int);
						}	
						WizardItems.Add(item);
					}
					if (Parameters.IndexOf(paramName) >= ParameterTypes.Count)
						ParameterTypes.Add(param.ParameterType);
					else
						ParameterTypes[Parameters.IndexOf(paramName)] = param.ParameterType;
			
					if (Parameters.IndexOf(paramName) >= TypeConverters.Count)
						TypeConverters.Add(null);
				}
			}
				
			// Setting a member fills in the display name from the attribute, whether it is a
			// method, its name and its return type. Members that are neither properties nor
			// methods would fail in the cast to MethodInfo.
			if (memberInfo != null)
			{
				object[] attrs = memberInfo.GetCustomAttributes(typeof(VeltaLia.Gui.Design.DisplayNameAttribute), false);
				if (attrs.Length > 0)
					DisplayName = ((VeltaLia.Gui.Design.DisplayNameAttribute) attrs[0]).Name;
				
				IsMethod = memberInfo is MethodInfo;
				MemberName = memberInfo.Name;
				ReturnType = memberInfo is PropertyInfo ? ((PropertyInfo) memberInfo).PropertyType : ((MethodInfo) memberInfo).ReturnType;
			}


		}
	}

	/// <summary>
	/// Gets or sets the name of the member.
	/// </summary>
	/// <value>The name of the member.</value>
	public string MemberName 
	{ 
		get{ return memberName; }
		set { memberName = value; }
	}
	
	/// <summary>
	/// Gets or sets a collection of parameters.
	/// </summary>
	/// <value>A collection of parameters.</value>
	public StringCollection Parameters 
	{ 
		get{ return parameters; }
		set { parameters = value; }
	}

	[XmlIgnore]
	internal ArrayList ParameterTypes 
	{ 
		get{ return parameterTypes; }
		set { parameterTypes = value; }
	}

	/// <summary>
	/// Gets or sets the return type of the wizard item.
	/// </summary>
	/// <value>The return type of the wizard item.</value>
	[XmlIgnore]
	internal Type ReturnType 
	{ 
		get{ return returnType; }
		set 
		{ 
			returnType = value; 
			// Setting ReturnType also resets IsIndicator and IsInt, so any value set earlier is
			// overwritten.
			IsIndicator = Globals.IsType(ReturnType, typeof(IndicatorBase));
			IsInt = value == typeof(int);
		}
	}
	#endregion

	#region Variables
	private string			displayName = String.Empty;
	private bool			isIndicator;
	private bool			isInt;
	private bool			isMethod;
	/// <summary>
	/// Items start as set. Only numeric method parameters are created as not set.
	/// </summary>
	private bool			isSet = true;
	private Hashtable		inputParameters = new Hashtable();
	private MemberInfo		memberInfo;
	private string			memberName = String.Empty;
	private StringCollection parameters = new StringCollection();
	private ArrayList 		parameterTypes = new ArrayList();
	private StringCollection values = new StringCollection();
	private ArrayList		typeConverters = new ArrayList();
	private Type			returnType;
	private StrategyWizardItemCollection wizardItems = new StrategyWizardItemCollection();
	#endregion
	
	/// <summary>
	/// Represents an item within the strategy wizard component.
	/// </summary>
	public StrategyWizardItem()
	{}
	
	/// <summary>
	/// Gets a string representation of the item.
	/// </summary>
	/// <returns>A string representation of the item.</returns>
	public override string ToString()
	{
		// ToString produces current-culture text for the property grid. GetCode() produces
		// invariant-culture code.
		return GetCode(true, false, true);
	}

	[XmlIgnore]
	internal ArrayList TypeConverters 
	{ 
		get{ return typeConverters; }
		set { typeConverters = value; }
	}
	
	/// <summary>
	/// Gets or sets the values that correlate to this 
	/// wizard item's parameters.
	/// </summary>
	/// <value>The values that correlate to this 
	/// wizard item's parameters.</value>
	public StringCollection Values 
	{ 
		get{ return values; }
		set { values = value; }
	}

	/// <summary>
	/// Gets or sets the collection of wizard items.
	/// </summary>
	/// <value>The collection of wizard items.</value>
	public StrategyWizardItemCollection WizardItems 
	{ 
		get{ return wizardItems; }
		set { wizardItems = value; }
	}
}

/// <summary>
/// A collection of StrategyWizardItems.
/// </summary>
public class StrategyWizardItemCollection : NTCollection
{
	#region Methods
	/// <summary>
	/// Adds a StrategyWizardItem to the collection.
	/// </summary>
	/// <param name="value">The StrategyWizardItem to add.</param>
	public void Add(StrategyWizardItem value)
	{
		List.Add(value);
	}
	
	/// <summary>
	/// Gets a StrategyWizardItem from the collection.
	/// </summary>
	/// <param name="index">An integer value indicating the zero-based index of a StrategyWizardItem in the collection.</param>
	/// <value>A StrategyWizardItem from the collection.</value>
	public new StrategyWizardItem this[int index]
	{
		get { return (StrategyWizardItem) List[index]; }
		set { List[index] = value; }
	}
	
	/// <summary>
	/// Determines the whether this collection contains a StrategyWizardItem.
	/// </summary>
	/// <param name="value">The StrategyWizardItem to locate.</param>
	/// <returns>true, if this collection contains a StrategyWizardItem; otherwise, false.</returns>
	public bool Contains(StrategyWizardItem value)
	{
		return List.Contains(value);
	}	
	
	/// <summary>
	/// Copies the StrategyWizardItem collection to an array, starting at a specified index.
	/// </summary>
	/// <param name="array">The array to copy to.</param>
	/// <param name="index">The index to start at.</param>
	public void CopyTo(StrategyWizardItem[] array, int index)
	{
		List.CopyTo(array, index);
	}	
	
	/// <summary>
	/// Gets the index of a StrategyWizardItem in the collection.
	/// </summary>
	/// <param name="value">The StrategyWizardItem to locate.</param>
	/// <returns>The zero-based index of the StrategyWizardItem, or -1 if it is not found.</returns>
	public int IndexOf(StrategyWizardItem value) 
	{
		return List.IndexOf(value);
	}
	
	/// <summary>
	/// Removes a StrategyWizardItem from the collection.
	/// </summary>
	/// <param name="value">The StrategyWizardItem to remove.</param>
	public void Remove(StrategyWizardItem value)
	{
		List.Remove(value);
	}
	#endregion
}

internal class StrategyWizardItemConverter : ExpandableObjectConverter
{		
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
	{
		if (sourceType == typeof(string))
			return true;
		else
			return base.CanConvertFrom(context, sourceType);
	} 
	
	public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
	{
		if (destinationType == typeof(string))
			return true; 
		else
			return base.CanConvertTo(context, destinationType);
	} 
	
	/// <summary>
	/// Text is tried as an int first and then as a double, both in the current culture, and is
	/// stored in invariant form. For example, "2,5" in a comma-decimal culture is stored as "2.5".
	/// Anything else, including non-string input or unparsable text, becomes the int 0.
	/// </summary>
	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) 
	{
		StrategyWizardItem si = null;
		bool isInt = false;
		
		if (value.GetType() == typeof(string)) 
		{    			
			try
			{
				value = Convert.ToInt32(value, Globals.CurrentCulture).ToString(CultureInfo.InvariantCulture);
				isInt = true;
				si = new StrategyWizardItem();
			}
			catch
			{
				try
				{
					value = Convert.ToDouble(value, Globals.CurrentCulture).ToString(CultureInfo.InvariantCulture);
					si = new StrategyWizardItem();
				}
				catch {}
			}		
		}
		
		if (si == null)
		{
			isInt = true;
			si = new StrategyWizardItem();
			value = "0";
		}
		
		si.DisplayName = "Numeric value";
		si.MemberName = (string) value;
		// ReturnType is assigned last so that IsInt reflects the parsed kind and IsIndicator is
		// cleared.
		si.ReturnType = isInt ? typeof(int) : typeof(double);
		
		return si;
	} 

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
	{
		if (destinationType == typeof(string)) 
			return ((StrategyWizardItem) value).ToString();
		else
			return base.ConvertTo(context, culture, value, destinationType);
	} 
	
	/// <summary>
	/// One descriptor is built per parameter, sharing this item's aligned lists, and the
	/// descriptors are ordered by parameter name. Element 0 of the base properties serves only as
	/// the template descriptor.
	/// </summary>
	public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
	{
		PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
		
		PropertyDescriptor pd = base.GetProperties(context, component, attrs)[0];
		
		ArrayList names = new ArrayList();
		
		foreach (string paramName in ((StrategyWizardItem) component).Parameters)
		{
			pdc.Add(new StrategyWizardPropertyDescriptor(pd, ((StrategyWizardItem) component).InputParameters, ((StrategyWizardItem) component).MemberInfo, ((StrategyWizardItem) component).Parameters, paramName, ((StrategyWizardItem) component).ParameterTypes, ((StrategyWizardItem) component).TypeConverters, ((StrategyWizardItem) component).Values, ((StrategyWizardItem) component).WizardItems));
			names.Add(paramName);
		}
		
		return pdc.Sort((string[])names.ToArray(typeof(string)));
	}	
}
