/*
 * Keeps eight integer key codes for market analyzer commands, split by Category into "\rSetup"
 * (three row and column commands) and "Properties" (five). Only reloadAllHistoricalData and
 * reloadNinjaScript start nonzero, and the rest start at 0. Clone creates a new instance and calls
 * CopyTo, which copies all eight properties through their setters. ToString joins the strings from
 * KeyConverter.GetHotKeys after a header.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VeltaLia.Gui.Design;
using DisplayNameAttribute = VeltaLia.Gui.Design.DisplayNameAttribute;

namespace VeltaLia.Data
{
	[TypeConverter(typeof(HotKeyConverter))]
	public class MarketAnalyzerHotKeys : ICloneable
	{
		#region Category(Setup)
		/// <summary>
		/// The three Setup properties repeat "\rSetup" exactly, with its leading '\r'. "Properties"
		/// has no prefix, so in ordinal order "\rSetup" compares before "Properties".
		/// </summary>
		[Category("\rSetup")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
    	[DisplayName("\r\rAdd Blank Row")]
    	[RefreshProperties(RefreshProperties.All)]
    	[TypeConverter(typeof(KeyConverter))]
    	public int AddBlankRow { get { return addBlankRow; } set { addBlankRow = value; } }
		#endregion
		
		#region Category(Setup)
		[Category("\rSetup")]
		[DisplayName("Add Label Row")]
		[TypeConverter(typeof(KeyConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public int AddLabelRow { get { return addLabelRow; } set { addLabelRow = value; } }
		#endregion
		
		#region Category(Properties)
		/// <summary>
		/// Alerts, AutoSort and RowFilter carry one leading '\r' in their display names, while the
		/// two reload commands carry none.
		/// </summary>
		[DisplayName("\rAlerts")]
		[Category("Properties")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int Alerts { get { return alerts; } set { alerts = value; } }
		#endregion
		
		#region Category(Properties)
		[TypeConverter(typeof(KeyConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Properties")]
		[DisplayName("\rAuto Sort")]
		public int AutoSort { get { return autoSort; } set { autoSort = value; } }
		#endregion

		#region ICloneable methods
		/// <summary>
		/// Fields start from their initializers (196690 and 116 for the two reload commands, 0
		/// otherwise) before CopyTo replaces every one.
		/// </summary>
		public object Clone()
		{
			MarketAnalyzerHotKeys p = new MarketAnalyzerHotKeys();
		 	CopyTo(p);
		  	return p;
		}
		#endregion

		#region Category(Setup)
		[Category("\rSetup")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("Columns...")]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int Columns { get { return columns; } set { columns = value; } }
		#endregion

		#region CopyTo
		/// <summary>
		/// The target must not be null, or the first line throws. The Setup values are copied
		/// first, then the Properties ones. Each assignment is independent, so order does not
		/// matter. Every property of the class appears here once.
		/// </summary>
		public void CopyTo(MarketAnalyzerHotKeys hotKeys)
		{
			hotKeys.AddBlankRow				= AddBlankRow;
			hotKeys.AddLabelRow				= AddLabelRow;
			hotKeys.Columns					= Columns;

			// properties menu
			hotKeys.Alerts					= Alerts;
			hotKeys.AutoSort				= AutoSort;
			hotKeys.RowFilter				= RowFilter;
			hotKeys.ReloadAllHistoricalData	= ReloadAllHistoricalData;
			hotKeys.ReloadNinjaScript		= ReloadNinjaScript;
		}
		#endregion

		#region Category(Properties)
		[Category("Properties")]
		[DisplayName("Reload All Historical Data")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int ReloadAllHistoricalData { get { return reloadAllHistoricalData; } set { reloadAllHistoricalData = value; } }
		#endregion
		
		#region Category(Properties)
		[RefreshProperties(RefreshProperties.All)]
		[Category("Properties")]
		[DisplayName("Reload NinjaScript")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		public int ReloadNinjaScript { get { return reloadNinjaScript; } set { reloadNinjaScript = value; } }
		#endregion
		
		#region Category(Properties)
		[DisplayName("\rRow Filter")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Properties")]
		public int RowFilter { get { return rowFilter; } set { rowFilter = value; } }
		#endregion
		
		#region ToString
		public override string ToString()
		{
			string s = "Market Analyzer Hot Keys:";
			foreach (string hotKey in KeyConverter.GetHotKeys(this)) 
				s += " " + hotKey;
			return s;
		}
		#endregion

		private int addBlankRow;
		private int addLabelRow;
		private int columns;
		
		private int alerts;
		private int autoSort;
		/// <summary>
		/// The value 196690 is what a new instance reports for ReloadAllHistoricalData until it is
		/// set.
		/// </summary>
		private int reloadAllHistoricalData = 196690;
		private int reloadNinjaScript = 116; // F5
		private int rowFilter;
	}
}
