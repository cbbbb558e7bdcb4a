/*
 * Defines a horizontal line at one price, built on the extended line with both anchors at bar 0
 * and the same value. Both IsAnchorOnChart overloads return true, so the line counts as on the
 * chart whatever range is visible. ToString gives the name and Y with two decimals, for example
 * Name='Horizontal Line' StartY='101.50'.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents a ChartHorizontalLine object.
	/// </summary>
	public class ChartHorizontalLine : ChartExtendedLine, IHorizontalLine
	{
		public ChartHorizontalLine()
		{
			drawTypeInt = DrawType.HorizontalLine;

			Pen.Dispose();
			Pen		= new Pen(Color.FromKnownColor(KnownColor.Blue));
			type	= Type.HorizontalLine;
		}

		/// <summary>
		/// Only the value matters: both anchors are bar 0 at the same price.
		/// </summary>
		public ChartHorizontalLine(int panel, bool autoScale, Pen pen, double value)
			: base(panel, autoScale, pen, 0, value, 0, value)
		{
			drawTypeInt = DrawType.HorizontalLine;
			type		= Type.HorizontalLine;
		}
		
		public override object Clone()
		{
			// The copy is rebuilt from Y alone, because no other anchor data affects a horizontal
			// line.
			return new ChartHorizontalLine(Panel, AutoScale, Globals.Clone(Pen), Y)
			{
				AttachedTo		= AttachedTo,
				drawnByScript	= drawnByScript,
				Locked			= Locked,
				Tag				= Tag
			};
		}

		internal override string Name
		{
			get { return "Horizontal Line"; }
		}

		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			return true;
		}

		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			return true;
		}
		
		public override string ToString()
		{
			return string.Format("Name='{0}' StartY='{1:F2}'", Name, Y);
		}
	}
}
