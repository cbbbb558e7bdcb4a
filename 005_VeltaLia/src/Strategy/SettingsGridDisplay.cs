#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// The Settings tab: the strategy's properties by category, as the property grid shows them.
	/// </summary>
	public class SettingsGridDisplay : PerformanceGridDisplay
	{
		public SettingsGridDisplay()
		{
			AddColumns("Setting", "Value");
		}

		/// <summary>
		/// Adds the row of a property: its display name and its value as text.
		/// </summary>
		public void AddSetting(DictionaryEntry entry, StrategyBase strategy)
		{
			PropertyDescriptor property = (PropertyDescriptor) entry.Value;
			object value = property.GetValue(strategy);
			string text;
			try { text = property.Converter.ConvertToString(value); }
			catch { text = value == null ? string.Empty : value.ToString(); }
			grid.Rows.Add((string) entry.Key, text);
		}

		/// <summary>
		/// Adds a bold header row for a category.
		/// </summary>
		public void AddSettingHeader(string category)
		{
			int row = grid.Rows.Add(category, string.Empty);
			grid.Rows[row].DefaultCellStyle.Font = new Font(grid.Font, FontStyle.Bold);
			grid.Rows[row].DefaultCellStyle.BackColor = SystemColors.Control;
		}
	}
}
