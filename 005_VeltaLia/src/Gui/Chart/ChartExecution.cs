/*
 * Draws one trade execution as an arrow below the bar's low for a long, or above the bar's high
 * for a short. Triangles at the fill price mark entries and exits, and a text label can sit beside
 * the arrow. The execution is passed to a constructor or fetched by Id through Load, which Plot
 * calls first. Plot stores the bar low or high in cache fields that IsOutlineVisible reads, so hit
 * tests follow the last paint. The marker shapes are static templates shared by all instances;
 * Plot shifts them to screen coordinates in place and must shift them back afterwards.
 * UpdateTextOnSameBar merges the labels of executions on one bar into a single label.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Text;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Db;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents an Execution object.
	/// </summary>
	public class ChartExecution : ChartObject
	{
		/// <summary>
		/// Pixel gap between the bar's low or high and the arrow; the next constant is the gap
		/// between the arrow and the text.
		/// </summary>
		private const int imageOffset = 5;
		private const int textOffset = 3;

		/// <summary>
		/// Polygon templates around the origin, with y growing downward. Entry draws a triangle
		/// extending left from its tip and exit one extending right. The long arrow has its tip at
		/// (0,0) pointing up over a shaft to y 15, and the short arrow's tip is at (0,15) pointing
		/// down.
		/// </summary>
		private static Point[] entryPoints						= new Point[4] { new Point(0, 0), new Point(-5, 5), new Point(-5, -5), new Point(0, 0) };
		private static Point[] exitPoints						= new Point[4] { new Point(0, 0), new Point(5, 5), new Point(5, -5), new Point(0, 0) };
		private static Point[] longPoints						= new Point[8] { new Point(0, 0), new Point(5, 5), new Point(2, 5), new Point(2, 15), new Point(-2, 15), new Point(-2, 5), new Point(-5, 5), new Point(0, 0) };
		private static Point[] shortPoints						= new Point[8] { new Point(-2, 0), new Point(2, 0), new Point(2, 10), new Point(5, 10), new Point(0, 15), new Point(-5, 10), new Point(-2, 10), new Point(-2, 0) };

		/// <summary>
		/// Set by Plot and read by IsOutlineVisible, so hit tests use the bar extremes from the
		/// last paint.
		/// </summary>
		private double cacheBarHigh					= 0;
		private double cacheBarLow					= 0;
		private string id							= string.Empty;
		private Execution execution					= null;
		/// <summary>
		/// True means Load must fetch the execution by id before the next paint; a constructor that
		/// receives an execution clears it.
		/// </summary>
		private bool lookup							= true;
		private ScaleJustification scaleJustification;
		/// <summary>
		/// Matches the arrow templates: x -5..5 is 11 pixels and y 0..15 is 16 pixels.
		/// </summary>
		private Size size							= new Size(11, 16);
		private string text							= string.Empty;
		/// <summary>
		/// Zero width means not measured yet; the Text setter resets it so Plot measures again.
		/// </summary>
		private Size textSize						= new Size(0, 0);
		internal ArrayList tradeLines				= new ArrayList();
        
		private static Pen pen						= new Pen(Color.Black);


		// public methods ......................................................................

		public ChartExecution()
		{
			// Executions cannot be selected by the user.
			Selectable = false;
		}

		public ChartExecution(Execution execution, int bar) : this()
		{
			StartBar		  = bar;
			this.execution	  = execution;
			this.lookup		  = false;
			this.text         = GetText(execution);
			Y				  = execution.Price;
		}

		public ChartExecution(Execution execution, DateTime time) : this()
		{
			// Drops sub-second precision, so 10:15:30.750 is stored as 10:15:30.
			if (time != new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second))
				time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
			
			this.execution	  = execution;
			this.lookup		  = false;
			this.text         = GetText(execution);
			Time			  = time;
			Y				  = execution.Price;
		}

		internal Execution Execution
		{
			get { return execution; }
		}

		/// <summary>
		/// Covers the arrow plus the text area. It is centred on the anchor x with the text width,
		/// below the low for longs and above the high for shorts. The text area counts only for
		/// TextAndMarker and is textOffset plus two text lines, which is 27 pixels when textHeight
		/// is 12.
		/// </summary>
		internal Rectangle GetBounds(ChartControl chartControl, ChartPanel chartPanel, ScaleJustification scaleJustification)
		{
			Bars bars		= chartControl.EquidistantBars ? chartControl.BarsArray[0] : globalObjectBarSeries;
			float textSpace	= globalObjectBarSeries.barsData.PlotExecutions == ChartExecutionStyle.TextAndMarker ? (textOffset + 2 * chartControl.textHeight) : 0;
			int dataBarLeftPadding;
			if (execution.MarketPosition == MarketPosition.Long)
			{
				dataBarLeftPadding = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
				return new Rectangle(dataBarLeftPadding - textSize.Width / 2, chartPanel.GetYByValue(bars.GetLow(StartBar), scaleJustification) + imageOffset, textSize.Width, (int)(size.Height + textSpace));
			}

			dataBarLeftPadding = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			return new Rectangle(dataBarLeftPadding - textSize.Width / 2, chartPanel.GetYByValue(bars.GetHigh(StartBar), scaleJustification) - imageOffset - size.Height - (int)textSpace, textSize.Width, (int)(size.Height + textSpace));
		}

		internal static string GetText(Execution execution)
		{
			// The first line is the execution name, or Buy or Sell when the name is empty; the
			// second line is the formatted quantity and price joined by " @ ".
			return (execution.Name.Length > 0 ? execution.Name : execution.MarketPosition == MarketPosition.Long ? "Buy" : "Sell") + "\r\n" + Globals.FormatQuantity(execution.Quantity, false) + " @ " + execution.Instrument.MasterInstrument.FormatPrice(execution.Price);
		}

		public string Id
		{
			get { return id; }
			// Setting an id marks the execution for reload on the next Load.
			set { id = value; lookup = true; }
		}

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			// Nothing can be hit at a negative bar or at a bar outside the painted range.
			if (StartBar < 0)
				return false;

			Bars bars = chartControl.EquidistantBars ? chartControl.BarsArray[0] : globalObjectBarSeries;

			if (StartBar < bars.cacheFirstIdxPainted || StartBar > bars.cacheLastIdxPainted)
				return false; 

			ChartPanel	chartPanel	= chartControl.Panels[Panel];
			int			indexOfBar	= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble)	: chartControl.GetXByTime(Time);
			float		textSpace	= globalObjectBarSeries.barsData.PlotExecutions == ChartExecutionStyle.TextAndMarker ? (textOffset + 2 * chartControl.textHeight) : 0;

			// In equidistant mode the bar index must exist; in time mode the anchor time must not
			// be after the session's last bar time.
			bool valid = chartControl.EquidistantBars ? StartBar < bars.Count : Time <= chartControl.commonSession.BarsMaxTime;

			if (valid && execution.MarketPosition == MarketPosition.Long)
			{
				int high = chartPanel.GetYByValue(cacheBarLow, this.ScaleJustification) + imageOffset;
				// A hit is either inside the arrow box or inside the text band, which runs from
				// textOffset below the arrow down to textSpace below it.
				if ((indexOfBar - size.Width / 2 <= x && x <= indexOfBar + size.Width / 2 && high <= y && y <= high + size.Height) || (indexOfBar - textSize.Width / 2 <= x && x <= indexOfBar + textSize.Width / 2 && high + size.Height + textOffset <= y && y <= high + size.Height + textSpace))
					return true;
			}
			else if (valid && execution.MarketPosition == MarketPosition.Short)
			{
				int low = chartPanel.GetYByValue(cacheBarHigh, this.ScaleJustification) - imageOffset - size.Height;
				// Mirrors the long case: the arrow sits above the high and the text band lies
				// above the arrow.
				if ((indexOfBar - size.Width / 2 <= x && x <= indexOfBar + size.Width / 2 && low <= y && y <= low + size.Height) || (indexOfBar - textSize.Width / 2 <= x && x <= indexOfBar + textSize.Width / 2 && low - textSpace <= y && y <= low - textOffset))
					return true;
			}

			return false;
		}

		private void Load()
		{
			if (!lookup)
				return;

			// The fetched object replaces any current execution, and lookup is cleared so the
			// fetch runs once per id change; if nothing comes back, Plot draws nothing.
			execution = (Execution) VeltaLia.Db.Globals.Engine.GetObject(typeof(Execution), id);
			this.lookup = false;
		}

		internal override string Name
		{
			get { return "Execution"; }
		}

		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			Load();

			if (execution == null || chartControl.BarsArray.Length == 0)
				return;

			// Measures the label only once after each text change.
			if (textSize.Width == 0 && Text.Length > 0)
				textSize = graphics.MeasureString(Text, chartControl.Font).ToSize();

			ChartPanel chartPanel = chartControl.Panels[Panel];

			// In time mode the arrow is placed at the x of the bar's end time rather than at the
			// anchor time.
			int indexOfBar = (chartControl.EquidistantBars ? chartControl.GetXByBarIdxEquidistant(StartBar) : chartControl.GetXByTime(globalObjectBarSeries.GetTimeEnd(StartBar)));
	
			Bars bars = chartControl.EquidistantBars ? chartControl.BarsArray[0] : globalObjectBarSeries;

			if (execution.MarketPosition == MarketPosition.Long)
			{
				Point[] pointsLong = longPoints;
				// Caches the low while converting it; the arrow's tip is imageOffset pixels below
				// the low.
				int high = chartPanel.GetYByValue(cacheBarLow = bars.GetLow(StartBar), this.ScaleJustification) + imageOffset;
				int y = chartPanel.GetYByValue(Y, this.ScaleJustification);

				// Shifts the shared template in place; it is shifted back at the end of this
				// branch so the next paint starts from the origin again.
				for (int i = 0; i < pointsLong.Length; i++)
					pointsLong[i].Offset(indexOfBar, high);
				
				// Anti-aliasing is switched on only for the polygons, and the caller's mode is
				// restored before the text is drawn.
				SmoothingMode temp = graphics.SmoothingMode;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.FillPolygon(bars.barsData.longExecutionBrush, pointsLong);

				// Entry and exit triangles are drawn at the fill price y and undone at once,
				// because the same template arrays serve every instance.
				if (execution.Entry)
				{
					for (int i = 0; i < entryPoints.Length; i++)
						entryPoints[i].Offset(indexOfBar, y);

					graphics.FillPolygon(bars.barsData.longExecutionBrush, entryPoints);
			
					for (int i = 0; i < entryPoints.Length; i++)
						entryPoints[i].Offset(-indexOfBar, -y);
				}

				if (execution.Exit)
				{
					for (int i = 0; i < exitPoints.Length; i++)
						exitPoints[i].Offset(indexOfBar, y);

					graphics.FillPolygon(bars.barsData.longExecutionBrush, exitPoints);
			
					for (int i = 0; i < exitPoints.Length; i++)
						exitPoints[i].Offset(-indexOfBar, -y);
				}
				graphics.SmoothingMode = temp;

				// Text is drawn unless only markers are wanted, starting textOffset below the
				// arrow.
				if (globalObjectBarSeries.barsData.PlotExecutions != ChartExecutionStyle.MarkersOnly)
					graphics.DrawString(Text, chartControl.Font, chartControl.axisBrush, indexOfBar, high + size.Height + textOffset, chartControl.executionStringFormat);
				
				for (int i = 0; i < pointsLong.Length; i++)
					pointsLong[i].Offset(-indexOfBar, -high);
				return;
			}


			if (execution.MarketPosition == MarketPosition.Short)
			{
				Point[] pointsShort = shortPoints;
				// Caches the high; the top of the arrow lies imageOffset plus the arrow height
				// above it.
				int low = chartPanel.GetYByValue(cacheBarHigh = bars.GetHigh(StartBar), this.ScaleJustification) - imageOffset - size.Height;
				int y = chartPanel.GetYByValue(Y, this.ScaleJustification);

				for (int i = 0; i < pointsShort.Length; i++)
					pointsShort[i].Offset(indexOfBar, low);
				
				SmoothingMode temp = graphics.SmoothingMode;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.FillPolygon(bars.barsData.shortExecutionBrush, pointsShort);
				
				if (execution.Entry)
				{
					for (int i = 0; i < entryPoints.Length; i++)
						entryPoints[i].Offset(indexOfBar, y);

					graphics.FillPolygon(bars.barsData.shortExecutionBrush, entryPoints);
			
					for (int i = 0; i < entryPoints.Length; i++)
						entryPoints[i].Offset(-indexOfBar, -y);
				}

				if (execution.Exit)
				{
					for (int i = 0; i < exitPoints.Length; i++)
						exitPoints[i].Offset(indexOfBar, y);

					graphics.FillPolygon(bars.barsData.shortExecutionBrush, exitPoints);
			
					for (int i = 0; i < exitPoints.Length; i++)
						exitPoints[i].Offset(-indexOfBar, -y);
				}
				graphics.SmoothingMode = temp;

				// Short labels are placed above the arrow by subtracting the text height, so the
				// size must be known here.
				if (textSize.Width == 0)
					textSize = graphics.MeasureString(text, chartControl.Font).ToSize();
				if (globalObjectBarSeries.barsData.PlotExecutions != ChartExecutionStyle.MarkersOnly)
					graphics.DrawString(Text, chartControl.Font, chartControl.axisBrush, indexOfBar, low - textOffset - textSize.Height, chartControl.executionStringFormat);

				for (int i = 0; i < pointsShort.Length; i++)
					pointsShort[i].Offset(-indexOfBar, -low);
			}
		}

		public override ScaleJustification ScaleJustification
		{
			get { return scaleJustification; }
			set { scaleJustification = value; }
		}

		internal string Text
		{
			get { return text; }
			// Changing the text clears the measured size so the next Plot measures the new label.
			set { text = value; textSize = new Size(0, 0); }
		}

		/// <summary>
		/// Scans the list for executions on barIdx that belong to bars or have no series. The first
		/// match receives all their labels joined by line breaks, and every later match gets empty
		/// text. With A, B and C on bar 10, A shows three labels and B and C show none.
		/// </summary>
		internal static void UpdateTextOnSameBar(ArrayList list, Bars bars, int barIdx)
		{
			ChartExecution chartObject = null;

			StringBuilder aggregatedText = new StringBuilder();

			foreach (ChartObject obj in list)
			{
				if (obj is ChartExecution && obj.StartBar == barIdx)
				{
					if (obj.globalObjectBarSeries != null && obj.globalObjectBarSeries != bars)
						continue;

					if (chartObject == null)
					{
						chartObject = obj as ChartExecution;
						aggregatedText.Append(GetText((obj as ChartExecution).Execution));
					}
					else
					{
						aggregatedText.Append("\r\n" + GetText((obj as ChartExecution).Execution));
						(obj as ChartExecution).Text = string.Empty;
					}
				}
			}

			if (chartObject != null)
				chartObject.Text = aggregatedText.ToString();
		}
	}
}
