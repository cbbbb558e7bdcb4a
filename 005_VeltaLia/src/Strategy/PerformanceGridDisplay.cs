#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// Base of the Strategy Performance grids (trades, periods, summary, settings, journal): a
	/// read-only grid with the columns its subclass declares, and the value formatting they share.
	/// </summary>
	public class PerformanceGridDisplay : UserControl
	{
		internal DataGridView grid;

		public PerformanceGridDisplay()
		{
			grid = new DataGridView();
			grid.Dock						= DockStyle.Fill;
			grid.ReadOnly					= true;
			grid.AllowUserToAddRows			= false;
			grid.AllowUserToDeleteRows		= false;
			grid.RowHeadersVisible			= false;
			grid.SelectionMode				= DataGridViewSelectionMode.FullRowSelect;
			grid.AutoSizeColumnsMode		= DataGridViewAutoSizeColumnsMode.AllCells;
			grid.BackgroundColor			= SystemColors.Window;
			Controls.Add(grid);
		}

		internal void AddColumns(params string[] names)
		{
			foreach (string name in names)
				grid.Columns.Add(name, name);
		}

		/// <summary>
		/// Removes every row.
		/// </summary>
		public void Clear()
		{
			grid.Rows.Clear();
		}

		/// <summary>
		/// A value in the unit given: currency with two decimals, percent as a percentage, points
		/// with the tick size's decimals.
		/// </summary>
		internal static string Format(double value, PerformanceUnit unit, double tickSize)
		{
			switch (unit)
			{
				case PerformanceUnit.Currency:	return Globals.FormatDouble(value, "0.00");
				case PerformanceUnit.Percent:	return Globals.FormatDouble(value * 100, "0.00") + "%";
				default:
					int decimals = tickSize <= 0 ? 2 : Math.Max(0, (int) Math.Ceiling(-Math.Log10(tickSize)));
					return Globals.FormatDouble(value, "0." + new string('0', Math.Max(1, decimals)));
			}
		}

		/// <summary>
		/// Colours the cell red when the value is negative.
		/// </summary>
		internal static void MarkNegative(DataGridViewCell cell, double value)
		{
			cell.Style.ForeColor = value < 0 ? Color.Red : Color.Black;
		}
	}
}
