using System;
using System.Collections;
using System.Drawing;

namespace VeltaLia.Data
{
	/// <summary>
	/// Colors by bar index of a bars series (bar, candle outline and back colors of charts,
	/// indicators and strategies); Color.Empty where none is set.
	/// </summary>
	public class ColorSeries
	{
		private Bars		bars;
		private Hashtable	colors		= new Hashtable();

		/// <summary>The bars the indexes refer to</summary>
		public Bars Bars
		{
			get { return bars; }
			set { bars = value; }
		}

		/// <summary>Color of the bar at the index; Color.Empty if none is set</summary>
		public Color Get(int index)
		{
			object color = colors[index];
			return color == null ? Color.Empty : (Color) color;
		}

		/// <summary>Clears all colors</summary>
		public void Reset()
		{
			lock (colors)
				colors.Clear();
		}

		/// <summary>Sets the color of the bar at the index; Color.Empty removes it</summary>
		public void Set(int index, Color color)
		{
			lock (colors)
			{
				if (color == Color.Empty)
					colors.Remove(index);
				else
					colors[index] = color;
			}
		}
	}
}
