/*
 * Holds the SuperDOM key codes for Center Last Traded Price and Hold as int properties that a
 * property grid can edit. Clone creates a new instance and fills it through CopyTo. ToString lists
 * the names that KeyConverter.GetHotKeys reports.
 */
namespace VeltaLia.Data
{
	using System;
	using System.ComponentModel;

	[TypeConverter(typeof(HotKeyConverter))]
	public class SuperDomHotKeys : ICloneable
	{
		private int centerLastTradedPrice	= 0;
		/// <summary>
		/// Hold is the only key with a non-zero default. It starts as the integer value of the
		/// Windows Forms Space key, while CenterLastTradedPrice starts at 0.
		/// </summary>
		private int hold					= (int) System.Windows.Forms.Keys.Space;

		[Category("General")]
		[VeltaLia.Gui.Design.DisplayName("Center Last Traded Price")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int CenterLastTradedPrice
		{
			get { return centerLastTradedPrice; }
			set { centerLastTradedPrice = value; }
		}

		public object Clone()
		{
			SuperDomHotKeys hotKeys = new SuperDomHotKeys();
			this.CopyTo(hotKeys);
			return hotKeys;
		}

		/// <summary>
		/// Copies both keys. A new property must be added here too, or Clone will reset it to its
		/// default.
		/// </summary>
		public void CopyTo(SuperDomHotKeys hotKeys)
		{
			hotKeys.CenterLastTradedPrice	= this.CenterLastTradedPrice;
			hotKeys.Hold					= this.Hold;
		}

		[Category("General")]
		[VeltaLia.Gui.Design.DisplayName("Hold")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int Hold
		{
			get { return hold; }
			set { hold = value; }
		}

		public override string ToString()
		{
			// Each name from GetHotKeys is appended after one space, so an empty result leaves
			// only the prefix.
			string hkString = "SuperDOM Hot Keys:";
			foreach (string name in VeltaLia.Data.KeyConverter.GetHotKeys(this))
			{
				hkString += ' ' + name;
			}
			return hkString;
		}
	}
}
