namespace VeltaLia.Strategy
{
	#region Using declarations
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Reflection;
	using VeltaLia.Cbi;
	using Data = VeltaLia.Data;
	using Gui = VeltaLia.Gui;
	using Gui.Chart;
	#endregion
	
	// attempts to override what is shown in the propertygrid
	internal class StrategyWizardPropertyDescriptor : PropertyDescriptor
	{
		private Attribute[] 				attributes;
		private Hashtable 					inputParameters;
		private	MemberInfo					memberInfo;
		private	StringCollection			parameters;
		private string 						parameterName;
		private	ArrayList					parameterTypes;
		private	ArrayList					typeConverters;
		private	StringCollection			values;
		private StrategyWizardItemCollection wizardItems;
		
		protected override	Attribute[] AttributeArray
		{
			get {return attributes;}
			set {attributes = value;}
		}
		public override bool CanResetValue(object component) {return false;}
		public override Type ComponentType
		{
			get
			{
				// we don't have any special Custom component types and return the base type instead
				if (memberInfo != null)
					return memberInfo.DeclaringType;
                return null;
			}
		}
		
		public override TypeConverter Converter 
		{
			get
			{ 
				if (typeConverters[parameters.IndexOf(parameterName)] == null)
					return base.Converter;
				else
					return (TypeConverter) typeConverters[parameters.IndexOf(parameterName)];
			}
		}
		
		public override string DisplayName
		{
			get
			{
				string parameterDisplayName = string.Empty;
				
				for (int i = 0; i < parameterName.Length; i++)
				{
					if (char.IsLetterOrDigit(parameterName[i]))
					{
						if (parameterDisplayName.Length > 0
							&& char.IsUpper(parameterName[i]))
							parameterDisplayName += " ";
						
						parameterDisplayName += 
							(parameterDisplayName.Length == 0) 
								? char.ToUpper(parameterName[i]) 
								: char.ToLower(parameterName[i]);
					}
				}
		
				return parameterDisplayName;
			}
		}
		
		public override object GetValue(object component)
		{
			// Every member finds this parameter's slot with parameters.IndexOf(parameterName), so
			// parameters, parameterTypes, typeConverters, values and wizardItems must stay
			// parallel and equally long. If the name is not found, IndexOf returns -1 and indexing
			// fails.
			Type			parameterType	= (Type)			parameterTypes[parameters.IndexOf(parameterName)];
			string			s				= values	  [parameters.IndexOf(parameterName)];

			// check if the parameter is of type double or type int and if a mathwizard is supplied
			// if so return the original custom mathwizard
			if (parameterType == typeof(double)
				|| parameterType == typeof(int))
			{
				// A non-empty DisplayName on the parallel wizard item is what marks a numeric
				// parameter as wizard-driven. PropertyType, SetValue and the constructor test the
				// same condition, so all four must agree.
				if (wizardItems[parameters.IndexOf(parameterName)].DisplayName.Length > 0)
				{
					// An unset "quantity" parameter is bound to DefaultQuantity the first time it
					// is read. IsSet is then true, so later reads keep whatever the user chose.
					if (!wizardItems[parameters.IndexOf(parameterName)].IsSet
						&& parameters[parameters.IndexOf(parameterName)] == "quantity")
					{
						wizardItems[parameters.IndexOf(parameterName)].DisplayName		= "DefaultQuantity";
						wizardItems[parameters.IndexOf(parameterName)].IsSet			= true;
						wizardItems[parameters.IndexOf(parameterName)].MemberName		= "DefaultQuantity";
						wizardItems[parameters.IndexOf(parameterName)].ReturnType		= typeof(int);
					}
					
					// overwrite with wizarditem parameters
					wizardItems[parameters.IndexOf(parameterName)].InputParameters = inputParameters;
					string rtnCode = wizardItems[parameters.IndexOf(parameterName)].GetCode();
					
					if (parameterType == typeof(int)
						&& !wizardItems[parameters.IndexOf(parameterName)].IsInt
						&& rtnCode != "0")
					{
						// An int parameter fed by a non-int wizard item is wrapped in a cast so
						// the generated code compiles. For example, "Close[0] * 2" becomes "(int)
						// (Close[0] * 2)". A literal "0" is left bare.
						values[parameters.IndexOf(parameterName)] = "(int) (" + rtnCode + ")";	
					}
					else
						values[parameters.IndexOf(parameterName)] = rtnCode;
					
					// Reading the value also rewrites values as a side effect, so the stored code
					// text is refreshed every time the grid asks for the value.
					return wizardItems[parameters.IndexOf(parameterName)];
				}
			}
			
			if (parameterType == typeof(Data.IDataSeries)
				&& wizardItems[parameters.IndexOf(parameterName)].DisplayName.Length > 0)
			{
				// overwrite with wizarditem parameters
				wizardItems[parameters.IndexOf(parameterName)].InputParameters = inputParameters;
				values[parameters.IndexOf(parameterName)] = wizardItems[parameters.IndexOf(parameterName)].GetCode(false, true, true);
				return wizardItems[parameters.IndexOf(parameterName)];
			}
			
			if (parameterType == typeof(double))
			{
				// Numbers are kept in values as invariant-culture text. If the text does not
				// parse, for example because it holds an expression, the raw string is returned
				// instead of throwing.
				try			{return Convert.ToDouble(s, System.Globalization.CultureInfo.InvariantCulture);}
				catch		{return s;}
			}
			else if(parameterType == typeof(int))
			{
				try			{return Convert.ToInt32(s, System.Globalization.CultureInfo.InvariantCulture);}
				catch		{return s;}
			}
			else if(parameterType == typeof(DateTime))
			{
				// check if the converter is a ShortTimeConverter
				if (typeConverters[parameters.IndexOf(parameterName)] != null)
				{
					// A non-null converter in this slot means a time-of-day parameter stored as
					// "HHmmss", for example "093000". Otherwise the value is a date stored as
					// "yyyyMMdd". SetValue writes the same two formats.
					try 		{return DateTime.ParseExact(s, "HHmmss", Globals.CurrentCulture);}
					catch		{return s;}
				}
				else
				{
					try 		{return DateTime.ParseExact(s, "yyyyMMdd", Globals.CurrentCulture);}
					catch		{return s;}
				}
			}
			else if (parameterType.IsEnum) // check if the parameter is of type enum
			{				
				// if some way a default constructed object has an empty string, we set the value to a valid value.
				if (s.Length == 0)
					s = values[parameters.IndexOf(parameterName)] = parameterType.FullName 
						+ "." + (parameterType == typeof(LogLevel) ? LogLevel.Information.ToString() : Enum.GetValues(parameterType).GetValue(0).ToString());
				
				// Enum values are stored as code such as "Full.Type.Name.Member". Only the text
				// after the last dot is parsed.
				string[] p = s.Split(new char[] {'.'});
				return Enum.Parse(parameterType, p[p.Length-1]);
			}
			else if(parameterType == typeof(string))
			{
				// set the default values for fromentry and orderName
				if (s.Length == 0)	
					if (parameters[parameters.IndexOf(parameterName)] == "fromEntry" || parameters[parameters.IndexOf(parameterName)] == "orderName")
						s = values[parameters.IndexOf(parameterName)] = "\"Default\"";
				
				// set alert id to a unique number if it was empty (preventing multiple alerts)
				if (s.Length == 0 
					&& memberInfo.Name == "Alert" 
					&& parameters[parameters.IndexOf(parameterName)] == "id")
				{
					// nextId is incremented after use, so each empty alert id gets a distinct
					// "MyAlert<n>". Because this runs on a read, every new alert whose id is still
					// empty takes the next number.
					s = values[parameters.IndexOf(parameterName)] = "\"MyAlert" + AlertEventArgs.nextId++ + "\"";
				}
				
				// String values are stored with their surrounding quotes. Anything shorter than
				// two characters cannot hold a quote pair and is returned as is. A verbatim
				// @"..." value has its leading @ removed along with the quotes.
				if (s.Length < 2)
					return s;
				
				if (s.Length >= 3 && s[0] == '@' && s[1] == '"')
					return s.Substring(2, s.Length-3);
				
				return s.Substring(1, s.Length-2);
			}
			else if (parameterType == typeof(Color))
			{
				// if some way a default constructed object has an empty string, we set the value to a valid value.
				if (s.Length == 0)
				{
					ChartObject n = null;

					// Substring(0, 4) throws for member names shorter than four characters. This
					// check is reached only for members with a Color parameter.
					if (memberInfo.Name.Substring(0, 4) == "Draw")
					{
						// The default colour is taken from the chart object that matches the Draw
						// method, where "DrawX" maps to "VeltaLia.Gui.Chart.ChartX". Filled shapes
						// use AreaColor, line objects use Pen.Color, and markers use Color.
						n = ChartObject.CreateFromDefault("VeltaLia.Gui.Chart." + memberInfo.Name.Replace("Draw", "Chart"));
						
						if (n is Gui.Chart.ChartArrowDown)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartArrowDown)n).Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartArrowUp)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartArrowUp)n).Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartDiamond)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartDiamond)n).Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartDot)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartDot)n).Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartEllipse)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartEllipse)n).AreaColor.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartExtendedLine)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartExtendedLine)n).Pen.Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartHorizontalLine)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartHorizontalLine)n).Pen.Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartLine)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartLine)n).Pen.Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartRay)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartRay)n).Pen.Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartRectangle)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartRectangle)n).AreaColor.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartSquare)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartSquare)n).Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartTriangleDown)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartTriangleDown)n).Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartTriangleUp)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartTriangleUp)n).Color.ToKnownColor()).ToString();
						else if (n is Gui.Chart.ChartVerticalLine)
							s = values[parameters.IndexOf(parameterName)] = "Color." + (((ChartVerticalLine)n).Pen.Color.ToKnownColor()).ToString();
						else
							s = values[parameters.IndexOf(parameterName)] = "Color.Red";
					}
					else if (memberInfo.Name == "Alert" && parameterName == "backColor")
					{
						s = values[parameters.IndexOf(parameterName)] = "Color.White";
					}
					else if (memberInfo.Name == "Alert" && parameterName == "foreColor")
					{
						s = values[parameters.IndexOf(parameterName)] = "Color.Black";
					}
					else
						s = values[parameters.IndexOf(parameterName)] = "Color.Red";
				}
			
				string[] p = s.Split(new char[] {'.'});
				// Color.FromName takes the part after "Color.". An unknown name yields a colour
				// that is not known rather than an exception.
				return Color.FromName(p[p.Length-1]);
			}
			else if (parameterType == typeof(bool))
			{
				if (s == string.Empty)
				{
					// A bool value stays as the text "False" or "True", not a bool. Empty text
					// becomes "False".
					s = values[parameters.IndexOf(parameterName)] = "False";
				}
				return s;
			}
			
			return s;
		}
		public override bool IsReadOnly { get {return false;}}
		public override string Name { get {return parameterName;}}
		public override Type PropertyType 
		{
			get
			{
				// A numeric or IDataSeries parameter that carries a wizard item shows as a
				// StrategyWizardItem, so the grid uses the item editors chosen in the constructor.
				Type		t	= (Type) parameterTypes[parameters.IndexOf(parameterName)];
				// return the wizard item type if a wizard item is supplied for the parameter
				if (t == typeof(double)
					|| t == typeof(int))
				{
					if (wizardItems[parameters.IndexOf(parameterName)].DisplayName.Length > 0)
						return typeof(StrategyWizardItem);
				}

				if (t == typeof(Data.IDataSeries)
					&& wizardItems[parameters.IndexOf(parameterName)].DisplayName.Length > 0)
					return typeof(StrategyWizardItem);
				
				return t;
			}
		}
		
		public StrategyWizardPropertyDescriptor(PropertyDescriptor descriptor, 
			Hashtable inputParameters, MemberInfo memberInfo, 
			StringCollection parameters, string parameterName, ArrayList parameterTypes, 
			ArrayList typeConverters, 
			StringCollection values, StrategyWizardItemCollection wizardItems) : base(descriptor)
		{
			this.inputParameters	= inputParameters;
			this.memberInfo			= memberInfo;
			this.parameters			= parameters;
			this.parameterName		= parameterName;
			this.parameterTypes		= parameterTypes;
			this.typeConverters		= typeConverters;
			this.values				= values;
			this.wizardItems		= wizardItems;

			// Attributes are chosen once, at construction. The first matching branch wins:
			// sound-file pickers first, then numeric editors, series input, the time converter,
			// and finally the plain category.
			if (memberInfo != null
				&& memberInfo.Name == "PlaySound" 
				&& parameterName == "fileName")
			{
				attributes = new Attribute[] 
				{
					new Data.GridCategoryAttribute("Parameters"),
					new RefreshPropertiesAttribute(RefreshProperties.All),
					new EditorAttribute(typeof(Gui.Design.SoundLocationEditor), typeof(UITypeEditor))
				};
			}
			else if(memberInfo != null
				&& memberInfo.Name == "Alert" 
				&& parameterName == "soundLocation")
			{
				attributes = new Attribute[] 
				{
					new Data.GridCategoryAttribute("Parameters"),
					new RefreshPropertiesAttribute(RefreshProperties.All),
					new EditorAttribute(typeof(Gui.Design.SoundLocationEditor), typeof(UITypeEditor))
				};
			}
			else if ((Type) parameterTypes[parameters.IndexOf(parameterName)] == typeof(int)
				|| (Type) parameterTypes[parameters.IndexOf(parameterName)] == typeof(double))
			{
				// A numeric parameter with no wizard item falls through this branch without
				// setting any attributes.
				if (wizardItems[parameters.IndexOf(parameterName)].DisplayName.Length > 0)
				{
					// check if we are dealing with a stop/target as it is valid then to input a zero
					if (memberInfo != null 
						&& memberInfo.GetCustomAttributes(typeof(Gui.Design.WizardActionAttribute), false).Length > 0
						&& (memberInfo.GetCustomAttributes(typeof(Gui.Design.WizardActionAttribute), false)[0] as Gui.Design.WizardActionAttribute).Category == "Stop/Target")
					{
						attributes = new Attribute[] 
						{
							new Data.GridCategoryAttribute("Parameters"),
							new RefreshPropertiesAttribute(RefreshProperties.All),
							new EditorAttribute(typeof(NumericEditorRestricted), typeof(UITypeEditor))
						};	
					}
					else
						attributes = new Attribute[] 
						{
							new Data.GridCategoryAttribute("Parameters"),
							new RefreshPropertiesAttribute(RefreshProperties.All),
							new EditorAttribute(typeof(NumericEditor), typeof(UITypeEditor))
						};	
				}
			}
			else if ((Type) parameterTypes[parameters.IndexOf(parameterName)] == typeof(Data.IDataSeries)
				&& wizardItems[parameters.IndexOf(parameterName)].DisplayName.Length > 0)
			{
				attributes = new Attribute[] 
				{
					new Data.GridCategoryAttribute("Parameters"),
					new RefreshPropertiesAttribute(RefreshProperties.All),
					new EditorAttribute(typeof(InputEditor), typeof(UITypeEditor))
				};
			}
			else if (typeConverters.Count > 0 && typeConverters[0] != null && typeConverters[0].GetType() == typeof(Gui.Design.ShortTimeConverter))
			{
				attributes = new Attribute[] 
				{
					new Data.GridCategoryAttribute("Parameters"),
					new RefreshPropertiesAttribute(RefreshProperties.All),
					new EditorAttribute(typeof(UITypeEditor), typeof(UITypeEditor))						
				};
			}
			else
				attributes = new Attribute[] 
					{
						new Data.GridCategoryAttribute("Parameters"),
						new RefreshPropertiesAttribute(RefreshProperties.All)
					};
		}
		
		public override void ResetValue(object component) {}
		
		public override void SetValue(object component, object value)
		{
			Type parameterType = (Type) parameterTypes[parameters.IndexOf(parameterName)];
			
			// A number without a wizard item (bars ago, offset) is stored by the branches below.
			if ((parameterType == typeof(double) 
				|| parameterType == typeof(int)) && wizardItems[parameters.IndexOf(parameterName)].DisplayName.Length > 0)
			{
				if (wizardItems[parameters.IndexOf(parameterName)].DisplayName.Length > 0)
				{
					// The edited value must be a StrategyWizardItem; the cast throws otherwise.
					// The stored code is regenerated with the same int-cast rule that GetValue
					// uses.
					wizardItems[parameters.IndexOf(parameterName)] = (StrategyWizardItem) value;
					string rtnValue = wizardItems[parameters.IndexOf(parameterName)].GetCode();
					if (parameterType == typeof(int)
						&& !wizardItems[parameters.IndexOf(parameterName)].IsInt
						&& rtnValue != "0")
					{
						values[parameters.IndexOf(parameterName)] = "(int) (" + rtnValue + ")";	
					}
					else
						values[parameters.IndexOf(parameterName)] = rtnValue;
				}
			}
			else if (parameterType == typeof(Data.IDataSeries) 
				&& wizardItems[parameters.IndexOf(parameterName)].DisplayName.Length > 0)
			{
				wizardItems[parameters.IndexOf(parameterName)] = (StrategyWizardItem) value;
				values[parameters.IndexOf(parameterName)] = wizardItems[parameters.IndexOf(parameterName)].GetCode(false, true, true);
			}
			else if (parameterType == typeof(double))
				values[parameters.IndexOf(parameterName)] = ((double) value).ToString(System.Globalization.CultureInfo.InvariantCulture);
			else if (parameterType == typeof(int))
				values[parameters.IndexOf(parameterName)] = ((int) value).ToString(System.Globalization.CultureInfo.InvariantCulture);
			else if(parameterType == typeof(DateTime))
			{
				// check if the converter is a ShortTimeConverter
				if (typeConverters[parameters.IndexOf(parameterName)] != null)
					values[parameters.IndexOf(parameterName)] = ((DateTime) value).ToString("HHmmss");
				else
					values[parameters.IndexOf(parameterName)] = ((DateTime) value).ToString("yyyyMMdd");
			}
			else if (parameterType.IsEnum)
				values[parameters.IndexOf(parameterName)] = parameterType.FullName + "." + value;
			else if (parameterType == typeof(string))
				values[parameters.IndexOf(parameterName)] = (((string) value).IndexOf('\\') >= 0 ? "@" : string.Empty) + "\"" + value + "\"";		
			else if (parameterType == typeof(Color))
				values[parameters.IndexOf(parameterName)] = "Color." + ((Color) value).Name;
			else 
				values[parameters.IndexOf(parameterName)] = value.ToString();
		}
		/// <summary>
		/// Values are never serialized or reset by the designer. The code text in values is the
		/// only stored form.
		/// </summary>
		public override bool ShouldSerializeValue(object component) {return false;}
	}
 	
	/// <summary>
	/// The StrategyWizardState represents a group of conditions and corresponding actions
	/// It includes a collection of condition sets and a collection of actions that are associated with stop/targets
	/// The stop/targets are triggered along with the entry actions - they are separated from entry actions because they
	/// are normally assigned a different WizardActionCategory and treated slightly differently when placing
	/// the resulting code
	/// </summary>
	public class StrategyWizardState
	{
		/// <summary>
		/// The stop/target actions are kept apart from the sets because they are triggered together
		/// with the entry actions and are placed differently in the generated code.
		/// </summary>
		private string								name					= string.Empty;
		private	StrategyWizardStateSetCollection	sets					= new StrategyWizardStateSetCollection();
		private	StrategyWizardActionCollection		stopTargets				= new StrategyWizardActionCollection();

		public string Name
		{
			get {return name;}
			set {name = value;}
		}
		
        /// <summary>
        /// Gets or sets the state of the sets.
        /// </summary>
        /// <value>The state of the sets.</value>
		public StrategyWizardStateSetCollection Sets
		{
			get {return sets;}
			set {sets = value;}
		}

        /// <summary>
        /// Gets or sets the stop targets.
        /// </summary>
        /// <value>The stop targets.</value>
		public StrategyWizardActionCollection StopTargets
		{
			get {return stopTargets;}
			set {stopTargets = value;}
		}
	}
	
	/// <summary>
	/// Each wizard state has one or more sets of conditions that include actions that are 
	/// associated with the conditions
	/// </summary>
	public class StrategyWizardStateSet
	{
		private StrategyWizardActionCollection 		actions 				= new StrategyWizardActionCollection();
		private	StrategyWizardConditionCollection 	conditions 				= new StrategyWizardConditionCollection();

        /// <summary>
        /// A collection of actions that are associated with the conditions in this class
        /// </summary>
        /// <value>The actions.</value>
		public StrategyWizardActionCollection Actions
		{
			get {return actions;}
			set {actions = value;}
		}
		
        /// <summary>
        /// A collection of conditions
        /// </summary>
        /// <value>The conditions.</value>
		public StrategyWizardConditionCollection Conditions
		{
			get {return conditions;}
			set {conditions = value;}
		}
	}
	
	// a collection of StrategyWizardStateSet(s)	
	public class StrategyWizardStateSetCollection : NTCollection
	{
        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
		public void Add(StrategyWizardStateSet value)	{ List.Add(value); }

        /// <summary>
        /// Gets the state set at the specified index.
        /// </summary>
        public StrategyWizardStateSet this[int index] { get { return (StrategyWizardStateSet)List[index]; } }

        /// <summary>
        /// Determines whether this collection contains the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>True if the collection contains the specified value, false otherwise.</returns>
		public bool Contains(StrategyWizardStateSet value)				{ return (List.Contains(value)); }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="index">The index.</param>
		public void CopyTo(StrategyWizardStateSet[] array, int index)	{ List.CopyTo(array, index); }
		
        /// <summary>
        /// Gets the index of the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The index of the specified value within this collection.</returns>
		public int IndexOf(StrategyWizardStateSet value)					{ return List.IndexOf(value); }
		
        /// <summary>
        /// Removes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
		public void Remove(StrategyWizardStateSet value)				{ List.Remove(value); }
	}

// used as the feed for the wizard condition variable property
class StrategyWizardVariableConverter : TypeConverter
{
	ArrayList variables = new ArrayList();
	
	public StrategyWizardVariableConverter()
		{
			//fill up list of valid variable names
			for (int i = 0; i < 10; i++) 			{variables.Add("Variable" + i);}
		}

	public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
	{
		// Without a context, no standard list is offered.
		if (context == null)
			return null;

		return new TypeConverter.StandardValuesCollection(variables);
	}
	
	/// <summary>
	/// Exclusive, so only the listed variable names can be chosen.
	/// </summary>
	public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)				{return true;}
	public override bool GetStandardValuesSupported(ITypeDescriptorContext context)				{return true;}
}
}
