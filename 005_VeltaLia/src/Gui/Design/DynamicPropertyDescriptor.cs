#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Wraps a property for a property grid so that its display name, attributes and read-only
	/// state can be changed, and so that it can be read from another object than the grid's
	/// component (the one GetTrueObjectDelegate gives for it).
	/// </summary>
	public class DynamicPropertyDescriptor : PropertyDescriptor
	{
		internal string					displayName;
		private GetTrueObjectDelegate	getTrueObject;
		private PropertyDescriptor		propertyDescriptor;
		private bool					readOnly;

		public DynamicPropertyDescriptor(PropertyDescriptor propertyDescriptor)
			: this(propertyDescriptor, (GetTrueObjectDelegate) null, null)
		{}

		public DynamicPropertyDescriptor(PropertyDescriptor propertyDescriptor, string displayName)
			: this(propertyDescriptor, (GetTrueObjectDelegate) null, null)
		{
			this.displayName = displayName;
		}

		public DynamicPropertyDescriptor(PropertyDescriptor propertyDescriptor, GetTrueObjectDelegate getTrueObject, Attribute[] attributes)
			: base(propertyDescriptor, attributes)
		{
			this.getTrueObject		= getTrueObject;
			this.propertyDescriptor	= propertyDescriptor;
			this.readOnly			= propertyDescriptor.IsReadOnly;
		}

		public override Type ComponentType		{ get { return propertyDescriptor.ComponentType; } }
		public override string DisplayName		{ get { return displayName != null ? displayName : base.DisplayName; } }
		public override bool IsReadOnly			{ get { return readOnly; } }
		public override Type PropertyType		{ get { return propertyDescriptor.PropertyType; } }

		public override bool CanResetValue(object component)
		{
			return !readOnly && propertyDescriptor.CanResetValue(TrueObject(component));
		}

		public override object GetValue(object component)
		{
			return propertyDescriptor.GetValue(TrueObject(component));
		}

		/// <summary>
		/// The attributes with their category marked to sort ahead of the others, so parameters
		/// come first on the grid.
		/// </summary>
		public static Attribute[] MakeParameterFirstOnGrid(AttributeCollection attributes)
		{
			ArrayList result = new ArrayList();
			foreach (Attribute attribute in attributes)
				if (attribute is CategoryAttribute)
					result.Add(new CategoryAttribute("\r" + ((CategoryAttribute) attribute).Category.TrimStart('\r')));
				else
					result.Add(attribute);
			return (Attribute[]) result.ToArray(typeof(Attribute));
		}

		public override void ResetValue(object component)
		{
			propertyDescriptor.ResetValue(TrueObject(component));
		}

		public void SetReadOnly(bool readOnly)
		{
			this.readOnly = readOnly || propertyDescriptor.IsReadOnly;
		}

		public override void SetValue(object component, object value)
		{
			propertyDescriptor.SetValue(TrueObject(component), value);
			OnValueChanged(component, EventArgs.Empty);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return propertyDescriptor.ShouldSerializeValue(TrueObject(component));
		}

		private object TrueObject(object component)
		{
			return getTrueObject != null ? getTrueObject(component) : component;
		}
	}
}
