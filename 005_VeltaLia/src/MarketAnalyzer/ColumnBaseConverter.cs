/*
 * Decides which properties a property grid shows for a market analyzer column, and in what form.
 * GetProperties walks the base converter's descriptors and skips those that do not fit the
 * column's type, data type or bar graph growth type. It wraps each kept one in a
 * DynamicPropertyDescriptor. The indicator's child properties and the period's bars type
 * properties are pulled up into the column's own list. GetIndicator and GetPeriod go with those
 * descriptors as GetTrueObjectDelegate callbacks that map the column to the indicator or period
 * object.
 */
namespace VeltaLia.MarketAnalyzer
{
    #region Using declarations
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Reflection;
    using VeltaLia.Cbi;
    using VeltaLia.Data;
    using VeltaLia.Gui.Design;
    using VeltaLia.Indicator;
    using Infragistics.Win.UltraWinGrid;
    #endregion

    /// <summary>
    /// This class provides methods to convert a column base object to a string.  This class is used
    /// by the .NET framework.
    /// </summary>
    public class ColumnBaseConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Only used for descriptors built from an indicator's child properties, which are created
        /// only when the component is an IndicatorColumn; any other component would throw
        /// InvalidCastException here.
        /// </summary>
        internal object GetIndicator(object component)
        {
            return ((IndicatorColumn)(component)).Indicator;
        }

        /// <summary>
        /// Given to the descriptors built from the bars type properties of the column's Period.
        /// </summary>
        internal object GetPeriod(object component)
        {
            return ((ColumnBase)(component)).Period;
        }

        /// <summary>
        /// Gets a System.ComponentModel.PropertyDescriptorCollection that represents 
        /// the properties of this object that should be exposed to the user interface.  This 
        /// method is called by the .NET framework.
        /// </summary>
        /// <param name="context">Context for which these properties are to be exposed.</param>
        /// <param name="component">Instance of Component containing these properties.</param>
        /// <param name="attrs">Attribute array to filter properties with.</param>
        /// <returns>System.ComponentModel.PropertyDescriptorCollection that represents the 
        /// properties of this object that should be exposed to the user interface</returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,
            object component, Attribute[] attrs)
        {
            // Starts empty, so a property is shown only if a branch below adds it.
            PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);

            foreach (PropertyDescriptor pd in base.GetProperties(context, component, attrs))
            {
                if ((pd.Name == "CalculateOnBarClose") && !((ColumnBase)(component)).CalculateOnBarCloseConfigurable)
                    continue;

                // The total row option applies only to columns whose DataType is double.
                if ((pd.Name == "ShowInTotalRow") && ((ColumnBase)(component)).DataType != typeof(double))
                    continue;

                // Regular columns hide all five bar graph settings.
                if ((((ColumnBase)(component)).ColumnType == ColumnType.Regular) &&
                    ((pd.Name == "AltBarColor") ||
                    (pd.Name == "BarColor") ||
                    (pd.Name == "BarGraphReferenceValue") ||
                    (pd.Name == "BarGraphGrowthMaxValue") ||
                    (pd.Name == "BarGraphGrowthType")))
                    continue;

                // Bar graph columns hide ForeColor.
                if ((((ColumnBase)(component)).ColumnType == ColumnType.BarGraph) &&
                    (pd.Name == "ForeColor"))
                    continue;

                // The alternate bar colour is only used for negative values of a centred bar
                // graph, so it is hidden for the other growth types.
                if ((((ColumnBase)(component)).ColumnType == ColumnType.BarGraph) &&
                    (((ColumnBase)(component)).BarGraphGrowthType != BarGraphGrowthType.Center) &&
                    (pd.Name == "AltBarColor"))
                    continue;

                // MaximumBarsLookBack and PriceType are kept only for indicator columns.
                if ((pd.Name == "MaximumBarsLookBack") && !(component is IndicatorColumn))
                    continue;

                if ((pd.Name == "PriceType") && !(component is IndicatorColumn))
                    continue;

                // FormatDecimals is never passed to the final branch below. It is added here or
                // not at all: never for string or bar graph columns, and not when the column type
                // has its own Format(double).
                if (pd.Name == "FormatDecimals")
                {
                    // Check if a Format() method is overriden (in the base class) in one of the properties of the column.
                    // If so, don't show the format property.

                    if ((((ColumnBase)(component)).DataType != typeof(string)) &&
                        (((ColumnBase)(component)).ColumnType != ColumnType.BarGraph)) // format is always disabled for bargraph
                    {
                        bool foundOverload = false;

                        // The scan covers public and non-public instance methods, including
                        // inherited ones. The DeclaringType test ignores the Format(double) that
                        // ColumnBase itself declares. For example, a column subclass declaring
                        // Format(double) sets foundOverload, and FormatDecimals is hidden. The
                        // loop does not stop at the first match.
                        foreach (MethodInfo mi in component.GetType().GetMethods(
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                        {
                            ParameterInfo[] parameters = mi.GetParameters();
                            if ((mi.Name == "Format") &&
                                (parameters.Length == 1) &&
                                (parameters[0].ParameterType == typeof(double)) &&
                                (mi.DeclaringType != typeof(ColumnBase)))
                            {
                                foundOverload = true;
                            }
                        }
                        
                        if (!foundOverload)
                        {
                            pdc.Add(new DynamicPropertyDescriptor(pd));
                        }
                    }
                }
                else if ((component is IndicatorColumn) &&
                    (pd.Name == "Indicator"))
                {
                    // Instead of one nested Indicator entry, each child property of the indicator
                    // becomes a top-level entry. SelectedSeries and PriceType are left out.
                    foreach (PropertyDescriptor pdSo in pd.GetChildProperties(
                        ((IndicatorColumn)(component)).Indicator))
                    {
                        if ((pdSo.Name == "SelectedSeries") || (pdSo.Name == "PriceType"))
                            continue;

                        // Set when the child property has VisualizationOnlyAttribute or
                        // Browsable(false); such properties are dropped. Meanwhile every
                        // CategoryAttribute is left out of attrList so a single Indicator category
                        // can be appended.
                        bool elElPut = false;
                        ArrayList attrList = new ArrayList();

                        foreach (Attribute at in pdSo.Attributes)
                        {
                            if ((at.GetType() == typeof(VisualizationOnlyAttribute)) ||
                                ((at.GetType() == typeof(BrowsableAttribute)) && (!((BrowsableAttribute)(at)).Browsable)))
                            {
                                elElPut = true;
                            }

                            if (at.GetType() != typeof(CategoryAttribute))
                            {
                                attrList.Add(at);
                            }
                        }

                        if (elElPut)
                            continue;

                        // Input keeps its attributes in their original order, with any
                        // CategoryAttribute replaced in place by the Indicator category. If Input
                        // has no CategoryAttribute, it gets no category. Its display name comes
                        // from System.ComponentModel.DisplayNameAttribute and falls back to the
                        // property name.
                        if (pdSo.Name == "Input")
                        {
                            string displayName = pdSo.Name;
                            ArrayList tmpAttrList = new ArrayList();
                            
                            foreach (Attribute at in pdSo.Attributes)
                            {
                                // get the display name
                                if (at is System.ComponentModel.DisplayNameAttribute)
                                    displayName = ((System.ComponentModel.DisplayNameAttribute)(at)).DisplayName;

                                // replace input's category
                                if (at is CategoryAttribute)
                                    tmpAttrList.Add(new CategoryAttribute("Indicator"));
                                else
                                    tmpAttrList.Add(at);
                            }

                            Attribute[] attrArray = new Attribute[tmpAttrList.Count];
                            tmpAttrList.CopyTo(attrArray);

                            DynamicPropertyDescriptor newInput = new DynamicPropertyDescriptor(pdSo, new GetTrueObjectDelegate(GetIndicator), attrArray);
                            newInput.displayName = displayName;
                            pdc.Add(newInput);
                        }
                        else
                        {
                            // For all other child properties, the Indicator category is appended
                            // as the last attribute.
                            attrList.Add(new CategoryAttribute("Indicator"));
                            Attribute[] attrs2 = new Attribute[attrList.Count];
                            for (int i = 0; i < attrList.Count; i++)
                                attrs2[i] = (Attribute)attrList[i];

                            pdc.Add(new DynamicPropertyDescriptor(pdSo, new GetTrueObjectDelegate(GetIndicator), attrs2));
                        }
                    }
                }
                else if ((component is IndicatorColumn) &&
                    (pd.Name == "DataSeriesName"))
                {
                    // GetSeriesNames lists the indicator's DataSeries properties other than Value,
                    // plus the type name if none of them is Values[0]. An indicator whose only
                    // such property is its first plot yields one name, so the series choice is
                    // hidden.
                    if (IndicatorSeriesConverter.GetSeriesNames(((IndicatorColumn)(component)).Indicator).Count > 1)
                        pdc.Add(new DynamicPropertyDescriptor(pd));
                }
                else if (pd.Name == "Period")
                {
                    // The Period descriptor itself is never added. When the data series is
                    // configurable, it is replaced by the properties of the BarsType instance for
                    // that period; otherwise nothing about the period is shown.
                    if (((ColumnBase)(component)).DataSeriesConfigurable)
                    {
                        foreach (PropertyDescriptor pdBse in BarsType.GetInstance(
                            ((ColumnBase)(component)).Period).GetProperties(
                            pd, ((ColumnBase)(component)).Period, attrs))
                        {
                            // One extra slot holds the category added after the copied attributes.
                            Attribute[] attrs2 = new Attribute[pdBse.Attributes.Count + 1];
                            pdBse.Attributes.CopyTo(attrs2, 0);
                            attrs2[attrs2.Length - 1] = new CategoryAttribute("\r\r\r\rData series");

                            pdc.Add(new DynamicPropertyDescriptor(pdBse,
                                new GetTrueObjectDelegate(GetPeriod), attrs2));
                        }
                    }
                }
                else if ((((ColumnBase)(component)).DataType != typeof(string)) || (pd.PropertyType != typeof(AlertConditionCollection)))
                {
                    // The nesting drops condition collections that do not fit the column. String
                    // columns lose AlertConditionCollection, CellConditionCollection and
                    // FilterConditionCollection properties. Bar graph columns lose
                    // CellConditionCollection. Because of operator precedence, this test adds the
                    // property when its type is not CellConditionCollection, or when the column is
                    // neither string nor bar graph.
                    if ((((ColumnBase)(component)).DataType != typeof(string)) && (((ColumnBase)(component)).ColumnType != ColumnType.BarGraph) || (pd.PropertyType != typeof(CellConditionCollection)))
                    {
                        if ((((ColumnBase)(component)).DataType != typeof(string)) || (pd.PropertyType != typeof(FilterConditionCollection)))
                        {
                            pdc.Add(new DynamicPropertyDescriptor(pd));
                        }
                    }
                }
            }
            // Only the properties added above are returned, so anything skipped does not appear in
            // the grid at all.
            return pdc;
        }
    }
}
