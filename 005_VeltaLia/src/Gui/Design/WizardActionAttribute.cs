#region Using declarations
using System;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Marks a strategy method that the strategy wizard offers as an action, under a category
	/// ("Drawing", "Stop/Target", ...).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class WizardActionAttribute : Attribute
	{
		private string category;

		public WizardActionAttribute(string category)
		{
			this.category = category;
		}

		public string Category
		{
			get { return category; }
		}
	}
}
