#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Shows a pen in a property grid as "color; dash style; width" and expands it to its color,
	/// dash style and width. Given a GetTrueObjectDelegate, the expanded properties read and
	/// write the pen that the delegate finds for the grid's component, so a converter of an
	/// owning object (a line, a plot) can list its pen's properties as its own.
	/// </summary>
	public class PenConverter : ExpandableObjectConverter
	{
		private GetTrueObjectDelegate getTrueObject;

		public PenConverter()
		{
		}

		public PenConverter(GetTrueObjectDelegate getTrueObject)
		{
			this.getTrueObject = getTrueObject;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is Pen)
			{
				Pen pen = (Pen) value;
				return SerializableColor.ToString(pen.Color) + "; " + pen.DashStyle.ToString() + "; " + pen.Width.ToString(culture) + "px";
			}
			return base.ConvertTo(context, culture, value, destType);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			PropertyDescriptorCollection ret = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(component, attrs))
				if (descriptor.Name == "Color" || descriptor.Name == "DashStyle" || descriptor.Name == "Width")
					ret.Add(new PenPropertyDescriptor(descriptor, getTrueObject));
			return ret;
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>
		/// One property of a pen, read and written on the pen the delegate finds.
		/// </summary>
		private class PenPropertyDescriptor : PropertyDescriptor
		{
			private PropertyDescriptor		descriptor;
			private GetTrueObjectDelegate	getTrueObject;

			public PenPropertyDescriptor(PropertyDescriptor descriptor, GetTrueObjectDelegate getTrueObject) : base(descriptor)
			{
				this.descriptor		= descriptor;
				this.getTrueObject	= getTrueObject;
			}

			public override Type ComponentType
			{
				get { return getTrueObject == null ? typeof(Pen) : typeof(object); }
			}

			public override bool IsReadOnly
			{
				get { return false; }
			}

			public override Type PropertyType
			{
				get { return descriptor.PropertyType; }
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			public override object GetValue(object component)
			{
				return descriptor.GetValue(Pen(component));
			}

			public override void ResetValue(object component)
			{
			}

			public override void SetValue(object component, object value)
			{
				descriptor.SetValue(Pen(component), value);
				OnValueChanged(component, EventArgs.Empty);
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}

			private object Pen(object component)
			{
				return getTrueObject == null || component is Pen ? component : getTrueObject(component);
			}
		}
	}
}
