/*
 * Holds one chart panel's layout and scale settings as plain fields behind pass-through
 * properties. There is no validation and no change notification, so whatever a caller sets is kept
 * as it is. Each scale setting comes in Right, Left and Over forms, except the grid line interval,
 * which has only Right and Left. Because the class is [Serializable] and ICloneable, these fields
 * are what runtime serialization stores, and Clone gives a field-by-field copy.
 */
using System;
using System.ComponentModel;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The settings of one chart panel that the chart keeps by panel index (ChartData.panelData):
	/// its share of the chart's height, whether it is maximized, and for each of its scales
	/// (right, left, overlay) the range, scaling, auto scale margins and grid line interval.
	/// </summary>
	[Serializable]
	public class PanelData : ICloneable
	{
		/// <summary>
		/// Runtime serialization writes these private fields rather than the properties, so
		/// renaming or retyping a field changes the stored form. A new panel starts with a ratio of
		/// 1, and the setter accepts any value, including zero and negative ones.
		/// </summary>
		private double							heightRatio						= 1;
		/// <summary>
		/// A new panel starts not maximized.
		/// </summary>
		private bool							maximized;

		/// <summary>
		/// Every scale of a new panel starts Automatic and Linear.
		/// </summary>
		private YAxisRangeType					yAxisRangeTypeRight				= YAxisRangeType.Automatic;
		private YAxisRangeType					yAxisRangeTypeLeft				= YAxisRangeType.Automatic;
		private YAxisRangeType					yAxisRangeTypeOver				= YAxisRangeType.Automatic;
		private YAxisScalingType				yAxisScalingTypeRight			= YAxisScalingType.Linear;
		private YAxisScalingType				yAxisScalingTypeLeft			= YAxisScalingType.Linear;
		private YAxisScalingType				yAxisScalingTypeOver			= YAxisScalingType.Linear;

		// the range of a fixed scale
		private double							fixedPanelMaxRight;
		/// <summary>
		/// The fixed bounds start at 0, and nothing here keeps a minimum below its maximum.
		/// </summary>
		private double							fixedPanelMinRight;
		private double							fixedPanelMaxLeft;
		private double							fixedPanelMinLeft;
		private double							fixedPanelMaxOver;
		private double							fixedPanelMinOver;

		// the margins an automatic scale adds above and below its values, in percent of the range or in price
		private AutoScaleMarginType				autoScaleMarginTypeRight		= AutoScaleMarginType.Percent;
		/// <summary>
		/// Each type says how its upper and lower margins are read: with Percent, an upper margin
		/// of 10 means 10 percent of the range.
		/// </summary>
		private AutoScaleMarginType				autoScaleMarginTypeLeft			= AutoScaleMarginType.Percent;
		private AutoScaleMarginType				autoScaleMarginTypeOver			= AutoScaleMarginType.Percent;
		/// <summary>
		/// The margins start at 0, so a new automatic scale adds no space above or below its
		/// values.
		/// </summary>
		private double							autoScaleMarginUpperRight;
		private double							autoScaleMarginLowerRight;
		private double							autoScaleMarginUpperLeft;
		private double							autoScaleMarginLowerLeft;
		private double							autoScaleMarginUpperOver;
		private double							autoScaleMarginLowerOver;
		/// <summary>
		/// Every scale starts with ScreenDateRange as its auto scale date range type.
		/// </summary>
		private AutoScaleDateRangeType			autoScaleDateRangeTypeRight		= AutoScaleDateRangeType.ScreenDateRange;
		private AutoScaleDateRangeType			autoScaleDateRangeTypeLeft		= AutoScaleDateRangeType.ScreenDateRange;
		private AutoScaleDateRangeType			autoScaleDateRangeTypeOver		= AutoScaleDateRangeType.ScreenDateRange;

		// 0 lets the scale choose the grid line interval
		private double							horizontalGridLinesIntervalRight;
		/// <summary>
		/// Only the right and left scales have a grid line interval; the overlay scale has none.
		/// </summary>
		private double							horizontalGridLinesIntervalLeft;
		/// <summary>
		/// Both scales start with an interval type of Points.
		/// </summary>
		private HorizontalGridlinesIntervalType	horizontalGridLinesIntervalTypeRight	= HorizontalGridlinesIntervalType.Points;
		private HorizontalGridlinesIntervalType	horizontalGridLinesIntervalTypeLeft		= HorizontalGridlinesIntervalType.Points;

		/// <summary>
		/// MemberwiseClone copies every field, including fields added later, without changes to
		/// this method; setting a property on the clone changes only the clone's own field.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Every property below reads and writes its field directly, with no range checks and no
		/// side effects.
		/// </summary>
		public double HeightRatio							{ get { return heightRatio; }						set { heightRatio = value; } }
		public bool Maximized								{ get { return maximized; }							set { maximized = value; } }

		/// <summary>
		/// Each Right, Left and Over property maps one to one onto the field with the same suffix.
		/// </summary>
		public YAxisRangeType YAxisRangeTypeRight			{ get { return yAxisRangeTypeRight; }				set { yAxisRangeTypeRight = value; } }
		public YAxisRangeType YAxisRangeTypeLeft			{ get { return yAxisRangeTypeLeft; }				set { yAxisRangeTypeLeft = value; } }
		public YAxisRangeType YAxisRangeTypeOver			{ get { return yAxisRangeTypeOver; }				set { yAxisRangeTypeOver = value; } }
		public YAxisScalingType YAxisScalingTypeRight		{ get { return yAxisScalingTypeRight; }				set { yAxisScalingTypeRight = value; } }
		public YAxisScalingType YAxisScalingTypeLeft		{ get { return yAxisScalingTypeLeft; }				set { yAxisScalingTypeLeft = value; } }
		public YAxisScalingType YAxisScalingTypeOver		{ get { return yAxisScalingTypeOver; }				set { yAxisScalingTypeOver = value; } }

		public double FixedPanelMaxRight					{ get { return fixedPanelMaxRight; }				set { fixedPanelMaxRight = value; } }
		public double FixedPanelMinRight					{ get { return fixedPanelMinRight; }				set { fixedPanelMinRight = value; } }
		public double FixedPanelMaxLeft						{ get { return fixedPanelMaxLeft; }					set { fixedPanelMaxLeft = value; } }
		public double FixedPanelMinLeft						{ get { return fixedPanelMinLeft; }					set { fixedPanelMinLeft = value; } }
		public double FixedPanelMaxOver						{ get { return fixedPanelMaxOver; }					set { fixedPanelMaxOver = value; } }
		public double FixedPanelMinOver						{ get { return fixedPanelMinOver; }					set { fixedPanelMinOver = value; } }

		public AutoScaleMarginType AutoScaleMarginTypeRight	{ get { return autoScaleMarginTypeRight; }			set { autoScaleMarginTypeRight = value; } }
		public AutoScaleMarginType AutoScaleMarginTypeLeft	{ get { return autoScaleMarginTypeLeft; }			set { autoScaleMarginTypeLeft = value; } }
		public AutoScaleMarginType AutoScaleMarginTypeOver	{ get { return autoScaleMarginTypeOver; }			set { autoScaleMarginTypeOver = value; } }
		public double AutoScaleMarginUpperRight				{ get { return autoScaleMarginUpperRight; }			set { autoScaleMarginUpperRight = value; } }
		public double AutoScaleMarginLowerRight				{ get { return autoScaleMarginLowerRight; }			set { autoScaleMarginLowerRight = value; } }
		public double AutoScaleMarginUpperLeft				{ get { return autoScaleMarginUpperLeft; }			set { autoScaleMarginUpperLeft = value; } }
		public double AutoScaleMarginLowerLeft				{ get { return autoScaleMarginLowerLeft; }			set { autoScaleMarginLowerLeft = value; } }
		public double AutoScaleMarginUpperOver				{ get { return autoScaleMarginUpperOver; }			set { autoScaleMarginUpperOver = value; } }
		public double AutoScaleMarginLowerOver				{ get { return autoScaleMarginLowerOver; }			set { autoScaleMarginLowerOver = value; } }
		public AutoScaleDateRangeType AutoScaleDateRangeTypeRight	{ get { return autoScaleDateRangeTypeRight; }	set { autoScaleDateRangeTypeRight = value; } }
		public AutoScaleDateRangeType AutoScaleDateRangeTypeLeft	{ get { return autoScaleDateRangeTypeLeft; }	set { autoScaleDateRangeTypeLeft = value; } }
		public AutoScaleDateRangeType AutoScaleDateRangeTypeOver	{ get { return autoScaleDateRangeTypeOver; }	set { autoScaleDateRangeTypeOver = value; } }

		/// <summary>
		/// Reads and writes the stored interval directly, including the default of 0, which lets
		/// the scale choose.
		/// </summary>
		public double HorizontalGridLinesIntervalRight		{ get { return horizontalGridLinesIntervalRight; }	set { horizontalGridLinesIntervalRight = value; } }
		public double HorizontalGridLinesIntervalLeft		{ get { return horizontalGridLinesIntervalLeft; }	set { horizontalGridLinesIntervalLeft = value; } }
		public HorizontalGridlinesIntervalType HorizontalGridLinesIntervalTypeRight	{ get { return horizontalGridLinesIntervalTypeRight; }	set { horizontalGridLinesIntervalTypeRight = value; } }
		public HorizontalGridlinesIntervalType HorizontalGridLinesIntervalTypeLeft	{ get { return horizontalGridLinesIntervalTypeLeft; }	set { horizontalGridLinesIntervalTypeLeft = value; } }
	}
}
