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
	}
}
