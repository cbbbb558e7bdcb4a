/*
 * Stores five integer key codes for grid commands, all in the "General" category, edited through
 * KeyEditor and shown through KeyConverter. ExportToExcel and Find get nonzero field initializers,
 * and the other three start at 0. Clone makes a fresh instance and calls CopyTo, which copies all
 * five properties. ToString joins KeyConverter.GetHotKeys output after a header.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VeltaLia.Gui.Design;
using DisplayNameAttribute = VeltaLia.Gui.Design.DisplayNameAttribute;

namespace VeltaLia.Data
{
	[TypeConverter(typeof(HotKeyConverter))]
	public class GridHotKeys : ICloneable
	{
		#region Category(General)
		/// <summary>
		/// The leading '\r' counts in these display names vary: three for Print, two for Export,
		/// one for Email Image and Save As, none for Find. The category string "General" is
		/// identical on all five properties.
		/// </summary>
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("General")]
		[RefreshProperties(RefreshProperties.All)]
		[DisplayName("\rEmail Image...")]
		[TypeConverter(typeof(KeyConverter))]
		public int EmailImage { get { return emailImage; } set { emailImage = value; } }
		#endregion
		
		#region ICloneable methods
		public object Clone()
		{
			GridHotKeys p = new GridHotKeys();
		 	CopyTo(p);
		  	return p;
		}
		#endregion

		#region Category(General)
		[TypeConverter(typeof(KeyConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("\r\rExport to Excel...")]
		[Category("General")]
		public int ExportToExcel { get { return exportToExcel; } set { exportToExcel = value; } }
		#endregion

		#region Category(General)
		[Category("General")]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("Find...")]
		public int Find { get { return find; } set { find = value; } }
		#endregion

		#region CopyTo
		/// <summary>
		/// The target must be non-null. If a property were left out here, its clone would keep the
		/// field initializer, for example 131149 for ExportToExcel, whatever the source held.
		/// </summary>
		public void CopyTo(GridHotKeys hotKeys)
		{
			hotKeys.EmailImage			= EmailImage;
			hotKeys.ExportToExcel		= ExportToExcel;
			hotKeys.Find				= Find;
			hotKeys.Print				= Print;
			hotKeys.SaveAs				= SaveAs;
		}
		#endregion
		
		#region Category(General)
		[Category("General")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("\r\r\rPrint...")]
		[RefreshProperties(RefreshProperties.All)]
		public int Print { get { return print; } set { print = value; } }
		#endregion

		#region Category(General)
		[Category("General")]
		[TypeConverter(typeof(KeyConverter))]
		[DisplayName("\rSave As...")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		public int SaveAs { get { return saveAs; } set { saveAs = value; } }
		#endregion

		#region ToString
		public override string ToString()
		{
			string s = "Grid Hot Keys:";
			foreach (string hotKey in KeyConverter.GetHotKeys(this)) 
				s += " " + hotKey;
			return s;
		}
		#endregion
		
		private int emailImage;
		/// <summary>
		/// The value 131149 is what a fresh GridHotKeys reports for ExportToExcel until a setter or
		/// CopyTo replaces it.
		/// </summary>
		private int exportToExcel = 131149;
		private int find = 131142; // CTRL F
		private int print;
		private int saveAs;
	}
}
