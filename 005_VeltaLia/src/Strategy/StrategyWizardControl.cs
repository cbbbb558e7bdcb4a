#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// One side of a condition: a tree of what can be compared (indicators, price data, numeric
	/// value, user inputs and variables) and a property grid for the chosen item's parameters.
	/// </summary>
	internal class StrategyWizardControl : UserControl
	{
		private StrategyWizardItem	conditionItem;
		private bool				enabledDataSeriesOnly;
		private bool				enabledNumericsOnly;
		private Hashtable			inputParameters		= new Hashtable();
		private bool				plotOnChartEnabled	= true;
		private bool				valuesOnly;
		private PropertyGrid		grdProperties;
		private Splitter			splitter;
		private TreeView			trvItems;

		public event EventHandler	ConditionItemChanged;

		private static readonly string[] PriceSeries = new string[] { "Close", "High", "Low", "Median", "Open", "Typical", "Weighted", "Volume" };

		public StrategyWizardControl()
		{
			trvItems		= new TreeView();
			splitter		= new Splitter();
			grdProperties	= new PropertyGrid();

			trvItems.Dock			= DockStyle.Top;
			trvItems.Height			= 220;
			trvItems.HideSelection	= false;
			trvItems.AfterSelect	+= new TreeViewEventHandler(OnAfterSelect);
			splitter.Dock			= DockStyle.Top;
			grdProperties.Dock		= DockStyle.Fill;
			grdProperties.ToolbarVisible = false;
			grdProperties.PropertyValueChanged += new PropertyValueChangedEventHandler(OnPropertyValueChanged);

			Controls.Add(grdProperties);
			Controls.Add(splitter);
			Controls.Add(trvItems);
			Fill();
		}

		/// <summary>
		/// The chosen item; setting it shows its parameters.
		/// </summary>
		public StrategyWizardItem ConditionItem
		{
			get { return conditionItem; }
			set
			{
				conditionItem = value;
				if (conditionItem != null)
					conditionItem.InputParameters = inputParameters;
				grdProperties.SelectedObject = conditionItem;
			}
		}

		/// <summary>
		/// Offer only data series (indicators and price data).
		/// </summary>
		public bool EnabledDataSeriesOnly
		{
			get { return enabledDataSeriesOnly; }
			set { enabledDataSeriesOnly = value; Fill(); }
		}

		/// <summary>
		/// Offer only what gives a number (no time, date or bool items).
		/// </summary>
		public bool EnabledNumericsOnly
		{
			get { return enabledNumericsOnly; }
			set { enabledNumericsOnly = value; Fill(); }
		}

		/// <summary>
		/// The strategy's user inputs, name to type; they are offered under "User defined inputs".
		/// </summary>
		internal Hashtable InputParameters
		{
			get { return inputParameters; }
			set { inputParameters = value; Fill(); }
		}

		/// <summary>
		/// Indicator items offer to plot the indicator on the strategy's chart.
		/// </summary>
		public bool PlotOnChartEnabled
		{
			get { return plotOnChartEnabled; }
			set { plotOnChartEnabled = value; }
		}

		public TreeView TreeView { get { return trvItems; } }

		/// <summary>
		/// Offer plain values only: numbers, user inputs and variables, no series.
		/// </summary>
		internal bool ValuesOnly
		{
			get { return valuesOnly; }
			set { valuesOnly = value; Fill(); }
		}

		/// <summary>
		/// A "Numeric value" item of the value given.
		/// </summary>
		internal static StrategyWizardItem NumericValue(double value, bool isInt)
		{
			StrategyWizardItem item = new StrategyWizardItem();
			item.DisplayName	= "Numeric value";
			item.MemberName		= isInt ? ((int) value).ToString(System.Globalization.CultureInfo.InvariantCulture) : value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			item.ReturnType		= isInt ? typeof(int) : typeof(double);
			return item;
		}

		private static void AddSpecialParameter(StrategyWizardItem item, string name, Type type, string value)
		{
			item.Parameters.Add(name);
			item.Values.Add(value);
			item.ParameterTypes.Add(type);
			item.TypeConverters.Add(null);
			item.WizardItems.Add(new StrategyWizardItem());
		}

		/// <summary>
		/// A fresh item for the tree node's tag: a member of the strategy class, a user input, a
		/// variable or a numeric value.
		/// </summary>
		private StrategyWizardItem CreateItem(object tag)
		{
			StrategyWizardItem item;
			if (tag is MemberInfo)
			{
				MemberInfo member = (MemberInfo) tag;
				item = new StrategyWizardItem();
				item.InputParameters = inputParameters;
				item.MemberInfo = member;
				if (member is MethodInfo && item.IsIndicator)
				{
					// Parameters start at the indicator's own defaults, inputs at the default input.
					object indicator = null;
					try { indicator = ((MethodInfo) member).ReturnType.Assembly.CreateInstance(((MethodInfo) member).ReturnType.FullName); }
					catch {}
					ParameterInfo[] parameters = ((MethodInfo) member).GetParameters();
					for (int i = 0; i < parameters.Length; i++)
					{
						if (parameters[i].ParameterType == typeof(IDataSeries))
						{
							item.Values[i] = "DefaultInput";
							continue;
						}
						PropertyInfo property = indicator == null ? null : indicator.GetType().GetProperty(item.Parameters[i]);
						object value = property != null ? property.GetValue(indicator, null) : null;
						if (parameters[i].ParameterType == typeof(int) || parameters[i].ParameterType == typeof(double))
						{
							item.WizardItems[i] = NumericValue(value == null ? 1 : Convert.ToDouble(value), parameters[i].ParameterType == typeof(int));
							item.Values[i] = item.WizardItems[i].GetCode();
						}
						else if (value != null)
							item.Values[i] = value is bool ? value.ToString() : value is Enum ? value.GetType().FullName + "." + value : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
					}
					AddSpecialParameter(item, "\tbarsAgo", typeof(int), "0");
					AddSpecialParameter(item, "\toffset", typeof(double), "0");
					AddSpecialParameter(item, "\toffsetType", typeof(CalculationMode), "VeltaLia.Strategy.CalculationMode.Ticks");
					AddSpecialParameter(item, "\tplot", typeof(string), "\"" + member.Name + "\"");
					if (plotOnChartEnabled)
						AddSpecialParameter(item, "\tplotOnChart", typeof(bool), "False");
				}
				else if (member is PropertyInfo && Array.IndexOf(PriceSeries, member.Name) >= 0)
				{
					AddSpecialParameter(item, "\tbarsAgo", typeof(int), "0");
					if (member.Name == "Volume")
						AddSpecialParameter(item, "\tmultiplier", typeof(double), "0");
					else
					{
						AddSpecialParameter(item, "\toffset", typeof(double), "0");
						AddSpecialParameter(item, "\toffsetType", typeof(CalculationMode), "VeltaLia.Strategy.CalculationMode.Ticks");
					}
				}
			}
			else if (tag is string && (string) tag == "Numeric value")
				item = NumericValue(0, false);
			else
			{
				item = new StrategyWizardItem();
				item.MemberName		= (string) tag;
				item.ReturnType		= inputParameters.Contains(tag) ? (Type) inputParameters[tag] : typeof(double);
				item.InputParameters = inputParameters;
			}
			return item;
		}

		/// <summary>
		/// Builds the tree from the strategy class the scripts compile (VeltaLia.Strategy.Strategy),
		/// or StrategyBase before any compile.
		/// </summary>
		private void Fill()
		{
			trvItems.Nodes.Clear();
			Type strategyType = Globals.Assemblies == null ? null : Globals.Assemblies.GetType("VeltaLia.Strategy.Strategy");
			if (strategyType == null)
				strategyType = typeof(StrategyBase);

			if (valuesOnly)
				strategyType = typeof(object);

			TreeNode indicators = new TreeNode("Indicators");
			SortedList sorted = new SortedList();
			foreach (MethodInfo method in strategyType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!typeof(IndicatorBase).IsAssignableFrom(method.ReturnType) || method.Name != method.ReturnType.Name)
					continue;
				ParameterInfo[] parameters = method.GetParameters();
				// The overload that takes the input series is the one offered.
				if (parameters.Length == 0 || parameters[0].ParameterType != typeof(IDataSeries))
					continue;
				sorted[method.Name] = method;
			}
			foreach (DictionaryEntry entry in sorted)
				indicators.Nodes.Add(NewNode((string) entry.Key, entry.Value));
			if (indicators.Nodes.Count > 0)
				trvItems.Nodes.Add(indicators);

			TreeNode priceData = new TreeNode("Price data");
			foreach (string name in PriceSeries)
			{
				PropertyInfo property = strategyType.GetProperty(name);
				if (property != null)
					priceData.Nodes.Add(NewNode(name, property));
			}
			if (priceData.Nodes.Count > 0)
				trvItems.Nodes.Add(priceData);

			if (!enabledDataSeriesOnly)
			{
				TreeNode misc = new TreeNode("Misc");
				misc.Nodes.Add(NewNode("Numeric value", "Numeric value"));
				trvItems.Nodes.Add(misc);

				if (inputParameters.Count > 0)
				{
					TreeNode inputs = new TreeNode("User defined inputs");
					foreach (string name in new SortedList(inputParameters).Keys)
						if (!enabledNumericsOnly || (Type) inputParameters[name] == typeof(int) || (Type) inputParameters[name] == typeof(double))
							inputs.Nodes.Add(NewNode(name, name));
					trvItems.Nodes.Add(inputs);
				}

				TreeNode variables = new TreeNode("User defined variables");
				for (int i = 0; i < 10; i++)
					variables.Nodes.Add(NewNode("Variable" + i, "Variable" + i));
				trvItems.Nodes.Add(variables);
			}
		}

		private static TreeNode NewNode(string text, object tag)
		{
			TreeNode node = new TreeNode(text);
			node.Tag = tag;
			return node;
		}

		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			if (e.Node.Tag == null)
				return;
			ConditionItem = CreateItem(e.Node.Tag);
			if (ConditionItemChanged != null)
				ConditionItemChanged(this, EventArgs.Empty);
		}

		private void OnPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			if (ConditionItemChanged != null)
				ConditionItemChanged(this, EventArgs.Empty);
		}
	}
}
