/*
 * Describes one action step of the strategy wizard and turns it into a line of strategy code.
 * Assigning MemberInfo reflects over a method's parameters and fills the Parameters, Values,
 * ParameterTypes, TypeConverters and WizardItems lists, which are matched by position. GetCode
 * then walks those lists to emit either an assignment or a call with literal arguments. Only the
 * non-XmlIgnore members are written by XmlSerializer, so after loading, ParameterTypes stays empty
 * until MemberInfo is assigned again. StrategyWizardActionConverter exposes each parameter as its
 * own property in a property grid, and StrategyWizardActionCollection is a typed list of actions.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Strategy
{
	/// <summary>
	/// The VeltaLia.Strategy.StrategyWizardAction class holds information
	/// about a strategy wizard action
	/// </summary>
	[TypeConverter(typeof(StrategyWizardActionConverter))]
	public class StrategyWizardAction
	{
		#region Variables

		private string						displayName			= string.Empty;
		private string						help				= string.Empty;
		private Hashtable					inputParameters		= new Hashtable();
		private MemberInfo					memberInfo;
		private string						memberName			= string.Empty;
		/// <summary>
		/// Parameters, Values, ParameterTypes and TypeConverters are parallel lists: entry i of
		/// each list belongs to the same method parameter.
		/// </summary>
		private StringCollection			parameters			= new StringCollection();
		private ArrayList					parameterTypes		= new ArrayList();
		private ArrayList					typeConverters		= new ArrayList();
		private StringCollection			values				= new StringCollection();
		private StrategyWizardItemCollection wizardItems			= new StrategyWizardItemCollection();

		#endregion

		#region Methods

		#region Internal

		/// <summary>
		/// Gets the code representation of this StrategyWizardAction
		/// </summary>
		/// <returns></returns>
		internal string GetCode()
		{
			bool isFirstParameter = true;
			string code = string.Empty;		
			
			// Setter-style members are written as assignments. For SetVariable, the first and last
			// characters of the first value are stripped, so the values "\"myVar\"" and "5" give
			// myVar = 5; this needs at least two values.
			if (memberName == "SetVariable")
				 code = values[0].Substring(1, values[0].Length - 2) + " = " + values[1];
			else if (memberName == "SetBackColor")
				 code = "BackColor = " + values[0];
			else if (memberName == "SetBackColorAll")
				 code = "BackColorAll = " + values[0];
			else if (memberName == "SetBarColor")
                code = "BarColor = " + values[0];
			else if (memberName == "SetCandleOutlineColor")
				code = "CandleOutlineColor = " + values[0];
			else
			{
				// INSTANCE METHOD
				code += memberName + "(";
				// Every other member becomes a call with its values emitted in parameter order, so
				// Values needs at least as many entries as Parameters.
				for (int i = 0; i < parameters.Count; i++)
				{
					if (!isFirstParameter)
						code += ", ";
					
					string val = values[i];
					
					// DEFAULT FOR AN EMPTY VALUE
					if (val.Length == 0)
					{
						// An empty value falls back to a literal of the known type: "" for string
						// and 0 for int. Other known types stay empty, and when no type is known
						// at all, "" is used.
						if (i < ParameterTypes.Count)
						{
							if (ParameterTypes[i] == typeof(string) )
							 	 val = "\"\"";
							else if (ParameterTypes[i] == typeof(int) )
							 	 val = "0";
						}
						else
							 val = "\"\"";
					}
					// MAKE THE DRAW OBJECT "tag" UNIQUE PER BAR
					else if (parameters[i] == "tag" && MemberName.Substring(0,4) == "Draw")
					{
						// For Draw members, a tag value such as "\"line\"" becomes "\"line\" +
						// CurrentBar", giving the drawing on each bar its own tag.
						val = this.values[i] + " + CurrentBar";
					}
					else if (parameters[i] == "orderName" || parameters[i] == "fromEntry")
					{
						// A value of "default" in any letter case becomes an empty string literal;
						// any other value gets the same boolean handling as ordinary parameters.
						if (values[i].ToUpper() == "\"DEFAULT\"")
							val = "\"\"";
						else
						{
							if (val == "True")
								 val = "true";
							else if (val == "False")
								 val = "false";
						}
					}
					else
					{
						// Turns the capitalised text of a bool into a C# literal.
						if (val == "True")
							 val = "true";
						else if (val == "False")
							 val = "false";
					}

					// REMOVE THE NAMESPACE
					val = val.Replace("System.Drawing.", string.Empty);
					// System.Drawing. is removed before System., otherwise
					// System.Drawing.Color.Red would become Drawing.Color.Red instead of
					// Color.Red.
					val = val.Replace("System.", string.Empty);
					val = val.Replace("VeltaLia.Cbi.", string.Empty);
					val = val.Replace("VeltaLia.Data.", string.Empty);
					val = val.Replace("VeltaLia.Strategy.", string.Empty);
					
					code += val;
					isFirstParameter = false;
				}
				code += ")";
			}
			return code;
		}
		
		#endregion

		#endregion

		#region Properties

		public string DisplayName
		{
			get
			{
				// Falls back to MemberName when no display name was set.
				if (displayName.Length != 0)
					return displayName;
				return memberName;
			}
			set { displayName = value; }
		}

		public string Help
		{
			get { return help; }
			set { help = value; }
		}

		[XmlIgnore()]
		internal Hashtable InputParameters
		{
			get { return inputParameters; }
			set { inputParameters = value; }
		}
		
		/// <summary>
		/// Gets or sets the reflection info that represents this class member as
		/// a property or method
		/// </summary>
		/// <returns></returns>
		[XmlIgnore()]
		internal MemberInfo MemberInfo
		{
			get { return memberInfo; }
            set
			{
				// Only method parameters are reflected; a property leaves the lists unchanged.
				// Parameters that are already present, as after XML loading, keep their saved
				// values and wizard items, while their types are refreshed and TypeConverters is
				// padded with null to match.
				memberInfo = value;
				
				// ADD PARAMETERS FOR METHODS
				if (memberInfo is MethodInfo)
				{
					foreach (ParameterInfo info in ((MethodInfo)memberInfo).GetParameters())
					{
						// ADD NEW PARAMETER
						if (!Parameters.Contains(info.Name))
						{
							Parameters.Add(info.Name);
							Values.Add(string.Empty);
							
							// ADD A WIZARD ITEM FOR THIS PARAMETER
							StrategyWizardItem wizardItem = new StrategyWizardItem();
                            // Only double and int parameters get a configured item, marked unset
                            // and typed. Other parameters get a default item, so WizardItems stays
                            // aligned with Parameters.
                            if (info.ParameterType == typeof(double) ||
								info.ParameterType == typeof(int))
							{
								wizardItem.IsSet		= false;
								wizardItem.MemberName	= info.Name;
								wizardItem.ReturnType	= info.ParameterType;
							}
							WizardItems.Add(wizardItem);
						}

						// ADD TYPE
						if (Parameters.IndexOf(info.Name) >= ParameterTypes.Count)
							ParameterTypes.Add(info.ParameterType);
						else
							 ParameterTypes[Parameters.IndexOf(info.Name)] = info.ParameterType;

						// ADD TYPE CONVERTER
						if (Parameters.IndexOf(info.Name) >= TypeConverters.Count)
							 TypeConverters.Add(null);
						
					}
				}

				// GET THE NAME FROM A ATTRIBUTE
				if (memberInfo != null)
				{
					// A DisplayNameAttribute declared directly on the member overrides the shown
					// name. MemberName is always taken from the reflected name.
					object[] a = memberInfo.GetCustomAttributes(
						typeof(VeltaLia.Gui.Design.DisplayNameAttribute), false);
					if (a.Length > 0)
						this.DisplayName = ((VeltaLia.Gui.Design.DisplayNameAttribute)a[0]).Name;
					
					this.MemberName = memberInfo.Name;
				}
			}
		}

		public string MemberName
		{
            get { return memberName; }
            set { memberName = value; }
        }

		public StringCollection Parameters
		{
            get { return parameters; }
            set { parameters = value; }
        }

		[XmlIgnore()]
		internal ArrayList ParameterTypes
		{
			get { return parameterTypes; }
			set { parameterTypes = value; }
		}

		[XmlIgnore()]
		internal ArrayList TypeConverters
		{
			get { return typeConverters; }
			set { typeConverters = value; }
		}

		public StringCollection Values
		{
            get { return values; }
            set { values = value; }
        }

		public StrategyWizardItemCollection WizardItems
		{
            get { return wizardItems; }
            set { wizardItems = value; }
        }
		
		#endregion
	}
	
				
	#region StrategyWizardActionCollection
	
	/// <summary>
	/// Typed wrapper that casts the entries of the base collection's List to StrategyWizardAction.
	/// </summary>
	public class StrategyWizardActionCollection : VeltaLia.Cbi.NTCollection
	{
		public void Add(StrategyWizardAction value)
		{
			List.Add(value);
		}
		
		public StrategyWizardAction this[int index]
		{
			get { return (StrategyWizardAction)List[index]; }
			set { List[index] = value; }
		}

		public bool Contains(StrategyWizardAction value)
		{
			return List.Contains(value);
		}
		
		public void CopyTo(StrategyWizardAction[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(StrategyWizardAction value)
		{
			return List.IndexOf(value);
		}
		
		public void Remove(StrategyWizardAction value)
		{
			List.Remove(value);
		}
	}
	
	#endregion
		
	#region StrategyWizardActionConverter
	
	internal class StrategyWizardActionConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,
            object component, Attribute[] attrs)
		{
            PropertyDescriptorCollection pdc =
				new PropertyDescriptorCollection(null);
			
			// The first base descriptor is handed to every parameter descriptor.
			PropertyDescriptor defaultPd = base.GetProperties(context, component, attrs)[0];

			ArrayList argNames = new ArrayList();
			foreach (string arg in ((StrategyWizardAction) component).Parameters)
			{
				// Each descriptor receives the action's own lists together with the parameter name
				// it stands for.
				pdc.Add(new StrategyWizardPropertyDescriptor(defaultPd,
					((StrategyWizardAction) component).InputParameters,
					((StrategyWizardAction) component).MemberInfo,
					((StrategyWizardAction) component).Parameters,
					arg,
					((StrategyWizardAction) component).ParameterTypes,
					((StrategyWizardAction) component).TypeConverters,
					((StrategyWizardAction) component).Values,
					((StrategyWizardAction) component).WizardItems));
					
				argNames.Add(arg);
			}
			// Sorting by the collected names keeps the grid properties in the method's parameter
			// order instead of alphabetical order.
			return pdc.Sort((string[])argNames.ToArray(typeof(string)));
        }
	}
	
	#endregion
}
