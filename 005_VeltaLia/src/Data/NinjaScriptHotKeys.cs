/*
 * Defines no hot key properties or fields, so CopyTo copies nothing. Clone still returns a
 * distinct new instance. ToString prints its header followed by whatever KeyConverter.GetHotKeys
 * yields for the instance.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VeltaLia.Gui.Design;

namespace VeltaLia.Data
{
	[TypeConverter(typeof(HotKeyConverter))]
	public class NinjaScriptHotKeys : ICloneable
	{
		#region ICloneable methods
		public object Clone()
		{
			NinjaScriptHotKeys p = new NinjaScriptHotKeys();
		 	CopyTo(p);
		  	return p;
		}
		#endregion

		#region CopyTo
		/// <summary>
		/// The body is empty because the class holds no state. A property added later must also be
		/// copied here.
		/// </summary>
		public void CopyTo(NinjaScriptHotKeys hotKeys)
		{
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			string s = "NinjaScript Hot Keys:";
			foreach (string hotKey in KeyConverter.GetHotKeys(this)) 
				s += " " + hotKey;
			return s;
		}
		#endregion
	}
}
