/*
 * Builds the property grid rows for a StrategyBase, deciding row by row what to hide, replace or
 * flatten according to the strategy's property* mode flags, its QuantityType and its order
 * handling settings. Flattened rows reach nested objects through the Get* methods, which are
 * passed as GetTrueObjectDelegate. These nested objects are the optimization method, the parameter
 * list and the bars period. GetProperties also changes the strategy, by seeding the bars period
 * optimization range before it lists anything.
 */
using System;
using System.Collections;
using System.ComponentModel;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;

namespace VeltaLia.Strategy
{
    /// <summary>
    /// strategy converter class
    /// </summary>
    public class StrategyBaseConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// Each of these getters casts the component back to StrategyBase, so descriptors built
		/// with them only work on strategy instances.
		/// </summary>
		internal object GetOptimizationMethod(object component)
		{
			return ((StrategyBase) component).OptimizationMethod;
		}
		
		internal object GetParameter(object component)
		{
			return ((StrategyBase) component).Parameters;
		}
		
		internal object GetPeriod(object component)
		{
			return ((StrategyBase) component).BarsPeriod;
		}

        /// <summary>
		/// Gets the properties for this component instance
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{	
			StrategyBase sb = (component as StrategyBase);

            // When the data series is being optimized and no range has been set (Min is 0), the
            // range starts at the current period. For example, a BarsPeriod.Value of 5 gives Min 5
            // and Max 5.
            if (sb.OptimizeDataSeries && sb.BarsPeriodParameter.Min == 0) {
                sb.BarsPeriodParameter.Max = sb.BarsPeriod.Value;
                sb.BarsPeriodParameter.Min = sb.BarsPeriod.Value;
            }

			// The bars type decides below whether SessionData is shown (intraday only) and which
			// child properties the BarsPeriod row expands into.
			BarsType barsType = BarsType.GetInstance(((StrategyBase) component).BarsPeriod);
			
			PropertyDescriptorCollection propCollection = new PropertyDescriptorCollection(null);
			PropertyDescriptor dynamicPropertyDescriptor = null;

			foreach (PropertyDescriptor propDesc in base.GetProperties(context, component, attrs))
			{
				//put description attribute; 
				if (propDesc.Name == "Name" && 
						component.GetType().GetCustomAttributes(typeof(DescriptionAttribute), false).Length > 0)
				{
					// Every DescriptionAttribute on the Name row is replaced with the first one
					// declared on the strategy class, so the grid shows the strategy's own
					// description there.
					ArrayList tempAttrs = new ArrayList();
					foreach(Attribute at in propDesc.Attributes)
						if (at.GetType() != typeof(DescriptionAttribute))
							tempAttrs.Add(at);
					
						
					tempAttrs.Add(component.GetType().GetCustomAttributes(typeof(DescriptionAttribute), false)[0]);
					
					Attribute[] myAttrs = new Attribute[tempAttrs.Count];

					for(int i=0; i<tempAttrs.Count; i++)
						myAttrs[i] = (Attribute) tempAttrs[i]; 
					
					dynamicPropertyDescriptor = new DynamicPropertyDescriptor(propDesc, null, myAttrs);
					((DynamicPropertyDescriptor) dynamicPropertyDescriptor).SetReadOnly(sb.restrictProperties);
					propCollection.Add(dynamicPropertyDescriptor);
				}
				else if (sb.propertyUp2CurrentDate && propDesc.Name == "BackTestTo")
				{
					// Skip
				}
				else if (!sb.propertyUp2CurrentDate && propDesc.Name == "Days2Load")
				{
					// Skip
				}				
				else if ((propDesc.Name == "SessionData") && !barsType.IsIntraday)
				{
					// Session only applicable to intraday
				}
				else
				{	
					bool dontDisplay = false; 
					// Outside backtest mode, properties in the "Optimize" and "\r\r\rTime frame"
					// categories are hidden, except SessionData and Days2Load, which stay.
					if (!sb.propertyBacktest)
					{
						foreach (Attribute oAttr in propDesc.Attributes)
							if (oAttr.GetType() == typeof(CategoryAttribute))
								if ((oAttr as CategoryAttribute).Category == "Optimize" ||
									(oAttr as CategoryAttribute).Category == "\r\r\rTime frame")
								{
									if (propDesc.Name != "SessionData" && propDesc.Name != "Days2Load") dontDisplay = true;
								}
						
						if (dontDisplay) continue;	
					}

					// On a chart, only the listed categories and parameter-marked properties
					// survive. Everything else is dropped before any later check runs.
					if (sb.propertyOnChart)
					{
						bool onChart = false; 
						foreach (Attribute oAttr in propDesc.Attributes)
							if ((oAttr.GetType() == typeof(CategoryAttribute) && 
								((oAttr as CategoryAttribute).Category == "Parameters" ||
								(oAttr as CategoryAttribute).Category == "Historical Fill Processing" ||
								(oAttr as CategoryAttribute).Category == "General" || 
								(oAttr as CategoryAttribute).Category == "Order Handling" ||
								(oAttr as CategoryAttribute).Category == "Order Properties")) ||
								GridCategoryAttribute.IsParameterAttribute(oAttr))
                                onChart = true;
						
						if (!onChart)
							continue;				
					}
					
					// In optimize or backtest mode the display name is resolved, and properties
					// marked as parameters are flagged. The flag is acted on only when optimizing.
					if (sb.propertyOptimize || sb.propertyBacktest)
					{
						string propName = propDesc.Name; 
						foreach (Attribute at in propDesc.Attributes)
						{
							if (at.GetType() == typeof(VeltaLia.Gui.Design.DisplayNameAttribute))
								propName = (at as VeltaLia.Gui.Design.DisplayNameAttribute).Name; 
							if (GridCategoryAttribute.IsParameterAttribute(at))
								dontDisplay = true; 
						}
							
						if (dontDisplay && sb.propertyOptimize)
						{
							bool addedParam = false;
							// The property is matched to Parameters by its property name, not its
							// display name. If no match is found, the row falls through to the
							// ordinary checks below.
							for (int i = 0; i < ((StrategyBase) component).Parameters.Count; i++)
								if (((StrategyBase) component).Parameters[i].Name == propDesc.Name) 
								{
                                    // Only int and double parameters become range rows bound to
                                    // Parameters[i]. These are the rows ParameterConverter reads
                                    // Index from. Other types stay ordinary single-value rows.
                                    if (((StrategyBase)component).Parameters[i].ParameterType != typeof(double) && ((StrategyBase)component).Parameters[i].ParameterType != typeof(int))                                     
                                        dynamicPropertyDescriptor = new DynamicPropertyDescriptor(propDesc, null, DynamicPropertyDescriptor.MakeParameterFirstOnGrid(propDesc.Attributes));
                                     else 
                                        dynamicPropertyDescriptor = new CollectionItemPropertyDescriptor(propName, new GetTrueObjectDelegate(GetParameter), ((StrategyBase) component).Parameters, i, DynamicPropertyDescriptor.MakeParameterFirstOnGrid(propDesc.Attributes));  
									propCollection.Add(dynamicPropertyDescriptor);
									addedParam = true; 
									break;
								}								
							
							if (addedParam) continue; 
						}
					}
					
					// BarsPeriodParameter appears only when optimizing the data series and is
					// never shown otherwise. After this, the skip chain tests conditions in order,
					// and the first one that matches decides the row, so a reorder can change what
					// is shown.
					if (propDesc.Name == "BarsPeriodParameter") 
					{
						if (sb.propertyOptimize && sb.OptimizeDataSeries)
						{
							dynamicPropertyDescriptor = new DynamicPropertyDescriptor(propDesc, "Value");
							((DynamicPropertyDescriptor) dynamicPropertyDescriptor).SetReadOnly(sb.restrictProperties);
							propCollection.Add(dynamicPropertyDescriptor);
						}	
					}
					else if (propDesc.Name == "CalculateOnBarClose" && sb.Account != null && sb.Account.Name == Connection.BacktestAccountName)
					{
						// Skip
					}
					else if (sb.Unmanaged && 
						(propDesc.Name == "EntriesPerDirection" || 
						propDesc.Name == "EntryHandling" || 
						propDesc.Name == "QuantityType" || 
						propDesc.Name == "StopTargetHandling" ))
					{
						// Skip
					}
					else if (!sb.propertyOnChart && propDesc.Name == "BarsDisplayText")
					{
						// dont show BarsDisplayText for strategies
						// Skip
					}
					else if (!sb.propertyOnChart && propDesc.Name == "Enabled" )
					{
						// dont show Enabled for strategies when run from NinjaScript Editor
						// Skip
					}
					else if (!sb.propertyWalkForward && propDesc.Name == "OptimizationPeriod" )
					{
						// Skip
					}
					else if (!sb.propertyWalkForward && propDesc.Name == "TestPeriod" )
					{
						// Skip
					}
					else if (!sb.propertySelectAccount && propDesc.Name == "Account") 
					{
						// Skip
					}	
					else if (sb.propertySelectedInstruments > 0 && propDesc.Name == "InstrumentOrInstrumentList") 
					{
						// Skip
					}			
					else if (!sb.propertyOptimize && propDesc.PropertyType == typeof(OptimizationMethod))
					{
						// Skip
					}
					else if (!sb.propertyOptimize && propDesc.PropertyType == typeof(OptimizationType))
					{
						// Skip
					}					
					else if (!(sb.propertyOptimize && sb.propertySelectedInstruments>1) && propDesc.Name == "Aggregated")
					{
						// Skip Aggregated
					}	
					else if (!sb.propertyOptimize && propDesc.Name == "KeepBestResults")
					{
						// Skip
					}
					else if (!sb.propertyOptimize && propDesc.Name == "OptimizeDataSeries")
					{
						// Skip
					}
					else if (sb.propertyBacktest && propDesc.Name == "CalculateOnBarClose")
					{
						// Skip
					}
					else if (sb.propertyBacktest && propDesc.Name == "ExitOnCloseSeconds")
					{
						// Skip
					}
					else if (sb.propertyBacktest && propDesc.Name == "RealtimeErrorHandling")
					{
						// Skip
					}
					else if (sb.propertyBacktest && propDesc.Name == "StopTargetHandling")
					{
						// Skip
					}
					else if (sb.propertyBacktest && propDesc.Name == "SyncAccountPosition")
					{
						// Skip
					}
					else if (!sb.propertyBacktest && propDesc.Name == "IncludeCommission")
					{
						// Skip
					}
					else if (!sb.ExitOnClose && propDesc.Name == "ExitOnCloseSeconds")
					{
						// Skip
					}
					else if (sb.QuantityType == QuantityType.Strategy && 
								(propDesc.Name == "AccountSize" || propDesc.Name == "DefaultQuantity"))
					{
						// Skip
					}
					else if (sb.QuantityType == QuantityType.AccountSize && 
						propDesc.Name == "DefaultQuantity")		
					{
						// Skip
					}
					else if (sb.QuantityType == QuantityType.DefaultQuantity && 
						propDesc.Name == "AccountSize")		
					{
						// Skip	
					}
					else
					{
						// The OptimizationMethod object's own settings are lifted into the grid
						// next to its row. The row itself is still added by the final branch
						// below.
						if (sb.propertyOptimize && propDesc.Name == "OptimizationMethod")
						{	
							foreach (PropertyDescriptor pd in propDesc.GetChildProperties(((StrategyBase) component).OptimizationMethod))
							{
								bool display = true; 
								ArrayList descAttrs = new ArrayList();
								foreach (Attribute attr in pd.Attributes)
								{
									// Only a child whose attributes include a CategoryAttribute is
									// added, and a Browsable(false) attribute met during the scan
									// stops it being added. The CategoryAttribute itself is not
									// copied onto the new row.
									if (attr.GetType() == typeof(BrowsableAttribute) && 
										(attr as BrowsableAttribute).Browsable == false)
									{
										display = true; 
										break;
									}
									else if (attr.GetType() == typeof(CategoryAttribute))
									{
										display = false; 
									}
									else
										descAttrs.Add(attr);
									
								}
								
								// RefreshProperties.All makes the grid query the whole list again
								// when one of these settings changes.
								descAttrs.Add(new RefreshPropertiesAttribute(RefreshProperties.All));
								
								if (!display) 
								{	
									Attribute[] att1 = new Attribute[descAttrs.Count];

									for(int i=0; i < descAttrs.Count; i++)
										att1[i] = (Attribute) descAttrs[i]; 

									dynamicPropertyDescriptor = new DynamicPropertyDescriptor(pd, new GetTrueObjectDelegate(GetOptimizationMethod), att1);
									((DynamicPropertyDescriptor) dynamicPropertyDescriptor).SetReadOnly(sb.restrictProperties);
									propCollection.Add(dynamicPropertyDescriptor);
								}	
							}				
						}

						// BarsPeriod is never shown as a single row. If the data series is
						// configurable, its bars type's child properties replace it, and each one
						// reads from the strategy's BarsPeriod through GetPeriod.
						if (propDesc.Name == "BarsPeriod")
						{
							// Extra Bars
							if (((StrategyBase) component).DataSeriesConfigurable)
							{
								foreach (PropertyDescriptor pd in barsType.GetProperties(propDesc, ((StrategyBase) component).BarsPeriod, attrs))
								{
									// Value is hidden while optimizing the data series, because
									// BarsPeriodParameter then carries its range.
									if (pd.Name == "Value") 
									{
										if (sb.OptimizeDataSeries && sb.propertyOptimize)
										{
											// Skip
											continue; 
										}
									}
									Attribute[] att = new Attribute[pd.Attributes.Count + 1];
									pd.Attributes.CopyTo(att, 0);
									// An extra CategoryAttribute is appended to the copied
									// attributes, putting every bars period row under
									// "\r\r\r\rData series".
									att[att.Length-1] = new CategoryAttribute("\r\r\r\rData series");
									dynamicPropertyDescriptor = new DynamicPropertyDescriptor(pd, new GetTrueObjectDelegate(GetPeriod), att);
									((DynamicPropertyDescriptor) dynamicPropertyDescriptor).SetReadOnly(sb.restrictProperties);
									propCollection.Add(dynamicPropertyDescriptor);
								}
							}
							// Extra Bars End						
						}
						else if ((propDesc.Name == "SessionData") && !barsType.IsIntraday)
						{
							// Session only applicable to intraday
						}
						else
						{
							// Every remaining property is shown with parameters placed first. When
							// properties are restricted, all of these rows become read-only except
							// Enabled.
							dynamicPropertyDescriptor = new DynamicPropertyDescriptor(propDesc, null, DynamicPropertyDescriptor.MakeParameterFirstOnGrid(propDesc.Attributes));
							((DynamicPropertyDescriptor) dynamicPropertyDescriptor).SetReadOnly(sb.restrictProperties && propDesc.Name != "Enabled");
							propCollection.Add(dynamicPropertyDescriptor);
						}
					}
				}
			}
			
			// The list is returned in the order the rows were added.
			return propCollection;
		}
	}
}
