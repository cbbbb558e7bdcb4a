/*
 * Shows an indicator's settings as an expandable block inside a property grid. The wrapper item
 * holds the indicator, and the converter picks which of the indicator's properties to show. Each
 * chosen property is wrapped in a descriptor that reads and writes straight to the indicator. The
 * descriptor shows it under a readable name in the Parameters category.
 */
namespace VeltaLia.Indicator
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms.Design;
	using System.Reflection;
	using System.Xml.Serialization;
	using VeltaLia.Data;
	
  /// <summary>
  /// Wrapper that lets the grid expand an indicator through the converter below instead of listing
  /// the wrapper's own members.
  /// </summary>
  [TypeConverter(typeof(IndicatorSelectorItemConverter))]
	class IndicatorSelectorItem
	{
		public IndicatorBase Indicator;
		
		public IndicatorSelectorItem(IndicatorBase indicator)
		{
			Indicator = indicator;
		}
	}

	class IndicatorSelectorItemConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			PropertyDescriptorCollection returnCollection = new PropertyDescriptorCollection(null);
			
			ArrayList idxArray = new ArrayList();
			
			// Properties are taken from the wrapped indicator, not from the item passed in by the
			// grid.
			foreach (PropertyDescriptor descriptor in base.GetProperties(context, (component as IndicatorSelectorItem).Indicator, attrs))
			{
				CategoryAttribute catAttr = (CategoryAttribute) descriptor.Attributes[typeof(CategoryAttribute)];
				// Keeps the input, keeps the plot selector only when the indicator has more than
				// one plot, and keeps parameter-category properties except PriceType.
				if (descriptor.Name == "Input"
					|| (descriptor.Name =="SelectedSeries" 
						//This stops anyone from choosing a plot if they want to go to the Indicator Property setting page and region data
              && (component as IndicatorSelectorItem).Indicator.Plots.Length > 1)
					|| (GridCategoryAttribute.IsParameterAttribute(catAttr) 
						&& descriptor.Name != "PriceType")) // Price type needs to be a dropdown only, thus is not custom converted
				{
					returnCollection.Add(new IndicatorSelectorPropertyDescriptor(descriptor, (component as IndicatorSelectorItem).Indicator));
					idxArray.Add(descriptor.Name);
				}
			}
			// Sorting by the names in the order they were collected keeps the order the base
			// converter gave, instead of an alphabetical one.
			return returnCollection.Sort((string[]) idxArray.ToArray(typeof(string)));
		}
	}

	/// <summary>
	/// Every get and set goes to the held indicator whatever component the grid passes in; the
	/// value is never reset or serialized.
	/// </summary>
	class IndicatorSelectorPropertyDescriptor : PropertyDescriptor 
	{
		private Attribute[] attributes;
		private string displayName;
		private IndicatorBase indicator;
		private PropertyDescriptor propertyDescriptor;

		protected override Attribute[] AttributeArray 
		{
			get { return attributes; }
			set { attributes = value; }
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override Type ComponentType
		{
			// The component type is the indicator's type, because values are read from the
			// indicator and not from the grid's component.
			get { return indicator.GetType();	}
		}

		public override string DisplayName
		{
			get { return displayName; }
		}

		public override object GetValue(object component)
		{
			return propertyDescriptor.GetValue(indicator);
		}

		private System.ComponentModel.TypeConverter typeConverter;

		public IndicatorSelectorPropertyDescriptor(PropertyDescriptor propertyDescriptor, IndicatorBase indicator) : base(propertyDescriptor)
		{
			// store our references
			this.indicator = indicator;
			this.propertyDescriptor = propertyDescriptor;
			// this will hold our final display name
			this.displayName = string.Empty;

			// pull the display name out of the property, letters and digits only
			for (int i = 0; i < propertyDescriptor.Name.Length; i++)
			{
				// The generated name keeps only letters and digits, puts a space before each later
				// capital and lowercases all but the first character; e.g. SelectedSeries becomes
				// "Selected series".
				if (char.IsLetterOrDigit(propertyDescriptor.Name[i]))
				{
					if (displayName.Length > 0 && char.IsUpper(propertyDescriptor.Name[i]))
						displayName += " ";
					
					displayName += (displayName.Length == 0 ? char.ToUpper(propertyDescriptor.Name[i]) : char.ToLower(propertyDescriptor.Name[i]));
				}
			}

			// A DisplayNameAttribute overrides the generated name, and any existing category is
			// dropped so only the Parameters category added below applies.
			ArrayList arrayList = new ArrayList();
			// go through our set of attributes
			foreach (Attribute attr in propertyDescriptor.Attributes)
			{
				// pull out the display name, but don't add it
				if (attr is DisplayNameAttribute)
					displayName = (attr as DisplayNameAttribute).DisplayName;
				else if (!(attr is System.ComponentModel.CategoryAttribute))
						arrayList.Add(attr);
			}
			// add our category
			arrayList.Add(new GridCategoryAttribute("Parameters"));
			
			// Only the plot selector gets a converter bound to this indicator; every other
			// property keeps the base converter.
			if (propertyDescriptor.Name == "SelectedSeries")
				typeConverter = new IndicatorSeriesConverter(indicator);
			
			attributes = new Attribute[arrayList.Count];
			// copy in the rest of the attributes
			arrayList.CopyTo(attributes);
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override Type PropertyType 
		{
			get { return propertyDescriptor.PropertyType; }
		}

		public override void ResetValue(object component)
		{
			return;
		}

		public override void SetValue(object component, object value)
		{
			try
			{
				propertyDescriptor.SetValue(indicator, value);
			}
			catch { }

		}
    
		public override bool ShouldSerializeValue(object component) 
		{
			return false;
		}

		public override System.ComponentModel.TypeConverter Converter
		{
			get 
			{
				// Falls back to the base converter unless the constructor set one for the plot
				// selector.
				if (typeConverter == null)
					return base.Converter;
				else				
					return typeConverter;
			}
		}


	}
}
