#region Using declarations
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Indicator;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// An entry of a list or combo box: shows its text and carries the object it stands for.
	/// </summary>
	internal class ListBoxItem
	{
		private string	text;
		private object	value;

		public ListBoxItem(string text, object value)
		{
			this.text	= text;
			this.value	= value;
		}

		public object Value
		{
			get { return value; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	/// <summary>
	/// The chart's shared helpers: drawing order and the drawing tools' property dialogs.
	/// </summary>
	public partial class Globals
	{
		/// <summary>
		/// Orders chart objects by ZOrder, lowest first, so the higher ones are drawn in front.
		/// </summary>
		public class ChartObjectComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((ChartObject) x).ZOrder.CompareTo(((ChartObject) y).ZOrder);
			}
		}

		/// <summary>
		/// Orders indicators by ZOrder, lowest first.
		/// </summary>
		public class ChartIndicatorComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((IndicatorBase) x).ZOrder.CompareTo(((IndicatorBase) y).ZOrder);
			}
		}

		/// <summary>
		/// Fills the attach-to list with what an object on the panel can be attached to: the
		/// panel's series, its indicators and, for a global object, its instrument. The entry the
		/// object is attached to is selected.
		/// </summary>
		internal static void ArrangeAttachedTo(ComboBox comboBox, ChartPanel chartPanel, ChartObject chartObject)
		{
			comboBox.Items.Clear();
			if (chartObject.AttachedTo is Instrument)
				comboBox.Items.Add(new ListBoxItem("Global: " + ((Instrument) chartObject.AttachedTo).FullName, chartObject.AttachedTo));
			foreach (Bars bars in chartPanel.barsArray)
				comboBox.Items.Add(new ListBoxItem(bars.Instrument.FullName + " / " + bars.Period.ToString(), bars));
			foreach (IndicatorBase indicator in chartPanel.indicators)
				comboBox.Items.Add(new ListBoxItem(indicator.ToString(), indicator));

			foreach (ListBoxItem item in comboBox.Items)
				if (item.Value == chartObject.AttachedTo)
				{
					comboBox.SelectedItem = item;
					break;
				}
		}

		/// <summary>
		/// True when two settings strings in the Fibonacci template format hold the same values.
		/// Numbers are compared by value; the extend flags are left out for the tools that can't
		/// extend and the divide flag for all but the circle.
		/// </summary>
		internal static bool CheckIfSettingsMatch(Type fibType, string settings, string baseSettings)
		{
			string[] groups		= settings.Split('|');
			string[] baseGroups	= baseSettings.Split('|');
			if (groups.Length != baseGroups.Length)
				return false;

			bool noExtend = fibType == typeof(FibonacciCircle) || fibType == typeof(FibonacciTimeExtensions) || fibType == typeof(GannFan) || fibType == typeof(AndrewsPitchfork);
			for (int i = 0; i < groups.Length; i++)
			{
				string[] fields		= groups[i].Split(';');
				string[] baseFields	= baseGroups[i].Split(';');
				if (fields.Length != baseFields.Length)
					return false;

				for (int k = 0; k < fields.Length; k++)
				{
					// group 10 holds auto scale, show text, lock, extend left, extend right, divide
					if (i == 10 && ((noExtend && (k == 3 || k == 4)) || (k == 5 && fibType != typeof(FibonacciCircle))))
						continue;

					double value, baseValue;
					if (double.TryParse(fields[k], NumberStyles.Float, CultureInfo.CurrentCulture, out value) && double.TryParse(baseFields[k], NumberStyles.Float, CultureInfo.CurrentCulture, out baseValue))
					{
						if (Math.Abs(value - baseValue) > 1E-10)
							return false;
					}
					else if (string.Compare(fields[k], baseFields[k], true, CultureInfo.InvariantCulture) != 0)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The scale side an object has now and the one it gets once attached to attachTo (a
		/// series, an indicator or an instrument), as ChartObject.ScaleJustification derives it.
		/// </summary>
		internal static void GetOldNewObjectJustification(ChartControl chartControl, ChartObject chartObject, object attachTo, out ScaleJustification oldScaleJustification, out ScaleJustification newScaleJustification)
		{
			oldScaleJustification = chartObject.ScaleJustification;
			newScaleJustification = ScaleJustification.Right;

			if (attachTo is Bars)
				newScaleJustification = ((Bars) attachTo).ScaleJustification;
			else if (attachTo is IndicatorBase)
				newScaleJustification = ((IndicatorBase) attachTo).ScaleJustification;
			else if (attachTo is Instrument && chartObject.Panel < chartControl.Panels.Length)
				foreach (Bars bars in chartControl.Panels[chartObject.Panel].barsArray)
					if (bars.Instrument.FullName == ((Instrument) attachTo).FullName)
					{
						newScaleJustification = bars.ScaleJustification;
						break;
					}
		}

		/// <summary>
		/// The decimals a price on the given scale of the panel is shown with: those of the tick
		/// size of the first series on that scale or, without one, the most the scale's own
		/// labels show for a value of this size (see ChartControl.FormatYValue).
		/// </summary>
		internal static int GetPriceDecimalNumbers(ChartPanel chartPanel, ScaleJustification scaleJustification, double value)
		{
			Bars bars = chartPanel.GetFirstBarsOnScale(scaleJustification);
			if (bars != null)
				return Math.Max(0, GetTickFormatString(bars.Instrument.MasterInstrument.TickSize).Length - 2);

			double abs = Math.Abs(value);
			return abs < 0.0001 ? 7 : abs < 0.001 ? 6 : abs < 0.01 ? 5 : abs < 0.1 ? 4 : abs < 1 ? 3 : abs < 100000 ? 2 : 0;
		}
	}
}
