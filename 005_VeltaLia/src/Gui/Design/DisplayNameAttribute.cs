#region Using declarations
using System;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// The name a property, class or enum member is shown under in property grids and lists.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
	{
		public DisplayNameAttribute(string name) : base(name)
		{}

		public string Name
		{
			get { return DisplayName; }
		}

		/// <summary>Shows the property of that name in a property grid's collection under another name.</summary>
		public static void SetDisplayName(System.ComponentModel.PropertyDescriptorCollection properties, string propertyName, string displayName)
		{
			System.ComponentModel.PropertyDescriptor property = properties.Find(propertyName, true);
			if (property == null)
				return;
			int index = properties.IndexOf(property);
			properties.RemoveAt(index);
			properties.Insert(index, new DynamicPropertyDescriptor(property, displayName));
		}
	}
}
