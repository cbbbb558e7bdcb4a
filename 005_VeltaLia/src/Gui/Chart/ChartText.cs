#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using VeltaLia.Gui.Design;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Gui.Chart
{
	#region ChartText
	/// <summary>
	/// Draws a text box on the chart.
	/// </summary>	
	public class ChartText : ChartObject, IDrawObject, IText
	{
		/// <summary>
		/// This reads and writes the shared stringFormat, which both GetBounds and Plot use, so a
		/// new alignment moves the measured box and the drawn text together.
		/// </summary>
		public StringAlignment Alignment
		{
			get{ return stringFormat.Alignment; } 
			set{ stringFormat.Alignment = value; }
		}
		
		/// <summary>
		/// alpha blending factor of the AreaColor (0 = transparent, 255 = opaque)
		/// </summary>
		public int AreaOpacity
		{
			get { return alpha; }
			set 
			{ 
				// The alpha is stored first, and then AreaColor is assigned to itself so that the
				// brush is rebuilt with the new alpha. For example, opacity 128 with a red area
				// gives a brush of ARGB(128,255,0,0).
				alpha = value;
				AreaColor = AreaColor;
			}
		}

        [XmlIgnore]
		public Color AreaColor
		{
			get{ return backColor; }
			// Every colour is kept in backColor. An empty colour goes to the brush as-is, with no
			// opacity applied; any other colour reaches the brush with the AreaOpacity alpha.
			set{ backColor = value; brush.Color = value == Color.Empty ? Color.Empty : Color.FromArgb(AreaOpacity, value); }
		}

		/// <summary>
		/// Assigning this goes through AreaColor, so the restored colour gets the current
		/// AreaOpacity.
		/// </summary>
		public string BackColorSerialize
		{
			get{ return SerializableColor.ToString(AreaColor); }
			set{ AreaColor = SerializableColor.FromString(value); }
		}

        [XmlIgnore]
		public int BarsAgo
		{
			// For example, CurrentBar 100 and StartBar 95 give 5.
			get {return CurrentBar - StartBar; }
			set	
			{
				// The setter does nothing unless the start bar would change and the object was
				// drawn by a script. StartBar is changed while the object is out of the locked
				// ChartObjects collection, and the object is then added back. If the object is not
				// in the collection, StartBar stays as it is.
				if (StartBar != CurrentBar - value && drawnByScript != null)
				{
					lock (chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this))
						{                                                                           
							ChartControl CC = chartControl;
							chartControl.ChartObjects.Remove(this);
							StartBar	= CurrentBar - value;
							CC.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		private Color		backColor	= Color.Empty;
		internal SolidBrush	brush = new SolidBrush(Color.Empty);
		internal Font		font = new Font("Arial", 8);
		private Pen			pen = new Pen(Color.FromKnownColor(KnownColor.Blue), 0);
		/// <summary>
		/// saveFont and saveText record the font and text that ChartTextFixed last measured, so it
		/// knows when textWidth and textHeight are out of date.
		/// </summary>
		internal Font		saveFont = new Font("Arial", 8); 
		internal string		saveText = string.Empty;
		internal StringFormat		stringFormat = new StringFormat();
		internal string		text = string.Empty;
		internal SolidBrush			textBrush = new SolidBrush(Color.Black);
		/// <summary>
		/// alpha starts at 0, so until AreaOpacity is set, any AreaColor gives a transparent brush
		/// and Plot skips the background fill.
		/// </summary>
		private int alpha;


		/// <summary>
		/// Initializes a new instance of the ChartText class.
		/// </summary>
		public ChartText() : base()
		{
			drawTypeInt = DrawType.Text;
			// With centred alignment, the anchor x is the horizontal middle of the text.
			stringFormat.Alignment = StringAlignment.Center;
		}
	
		/// <summary>
		/// Initializes a new instance of the ChartText class.
		/// Positions the text box to bar and value.
		/// </summary>
		public ChartText(int panel, bool autoScale, string text, int bar, double value) : base(panel, autoScale, bar, value)
		{
			drawTypeInt = DrawType.Text;
			stringFormat.Alignment = StringAlignment.Center;
			this.text = text;
		}

		/// <summary>
		/// Initializes a new instance of the ChartText class.
		/// Positions the text box to datetime and value.
		/// </summary>
		public ChartText(int panel, bool autoScale, string text, DateTime time, double value) : base(panel, autoScale, time, value)
		{
			drawTypeInt = DrawType.Text;
			stringFormat.Alignment = StringAlignment.Center;
			this.text = text;
		}

		public override object Clone()
		{
			// The copy is built with the time-based constructor, so it keeps the time anchor and
			// not a bar index.
			ChartText Clone = new ChartText(Panel, AutoScale, Text, Time, Y);
			Clone.Alignment = Alignment;
			Clone.AreaOpacity = AreaOpacity;
			Clone.AttachedTo = AttachedTo;
			Clone.AreaColor = AreaColor;
			Clone.TextColor = this.TextColor;
			Clone.drawnByScript = drawnByScript;
			// The Font setter clones its value again, so the copy never shares a font with the
			// source.
			Clone.Font = (Font) Font.Clone();

			Clone.Locked = Locked;
			Clone.YPixelOffset = YPixelOffset;

			Clone.Pen			= Gui.Globals.Clone(Pen);
			Clone.Pen.Color = Pen.Color;
			Clone.Tag = Tag;
			return Clone; 
		}

        [XmlIgnore]
		public Color TextColor
		{
			get{ return textBrush.Color; }
			set{ textBrush.Dispose(); textBrush = new SolidBrush(value); }
		}

		public int ColorSerialize
		{
			get{ return TextColor.ToArgb(); }
			set{ TextColor = Color.FromArgb(value); }
		}
		
		public override void CopyGlobalPropertiesTo(ChartObject chartObject)
		{
			base.CopyGlobalPropertiesTo(chartObject);
			
			// The target is cast with as and is then used directly, so it must be a ChartText.
			ChartText clone = chartObject as ChartText;
			clone.AreaColor					= AreaColor;
			clone.TextColor					= TextColor;
			clone.Font						= (Font) Font.Clone();
			clone.Pen						= Gui.Globals.Clone(Pen);
			clone.Alignment					= Alignment;
			clone.AreaOpacity				= AreaOpacity;
			clone.YPixelOffset				= YPixelOffset;
			clone.Text						= Text;
		}
		
		public override void Dispose()
		{
			base.Dispose();
			
			brush.Dispose();
			textBrush.Dispose();
			pen.Dispose();
			font.Dispose();
			saveFont.Dispose();
			stringFormat.Dispose();
		}

        [XmlIgnore]
		public Font Font
		{
			get { return font; }
			// A clone is stored, so the caller keeps ownership of the font it passed in.
			set { font = (Font) value.Clone(); }
		}
		
		public SerializableFont FontSerializable 
		{
			get {return SerializableFont.FromFont(Font); }
			set {Font = SerializableFont.ToFont(value); }
		}
		
		internal override void GetAnchorsFromXml(XmlDocument doc, int [] pasteOffsetCounter, bool incrementOffset, double yOffset, double yMin, int maxBars, ChartControl chartControl, DateTime maxTime, Bars newBaseBars)
		{
			// In equidistant mode, the saved Time is turned into a fractional bar index against
			// the new base bars when there are any; otherwise the saved StartBarDouble is used as
			// it is. In time mode only Time is restored.
			Y = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText);
			if (chartControl.EquidistantBars)
				if (newBaseBars != null && newBaseBars.Count >0 )
					this.startBarDouble = newBaseBars.GetBarIdxDoubleByTime(chartControl, DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture));
				else
					this.startBarDouble = Convert.ToDouble(doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText, CultureInfo.InvariantCulture);
			else
				Time = DateTime.Parse(doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText, CultureInfo.InvariantCulture);
			
			
			if (chartControl.EquidistantBars)
			{
				// pasteOffsetCounter is a one-element array shared by the objects pasted in one
				// operation. Each accepted paste increments it, shifts the anchor right by that
				// many bars and moves Y down by counter times yOffset. For example, with counter
				// 0, yOffset 2 and Y 100, the counter becomes 1, the bar goes up by 1 and Y
				// becomes 98. The shift happens only while the result stays below maxBars and
				// above yMin.
				if( incrementOffset && startBarDouble + pasteOffsetCounter[0] < maxBars && Y - ((pasteOffsetCounter[0]+1) * yOffset) > yMin)
				{
					pasteOffsetCounter[0]++;
					startBarDouble += pasteOffsetCounter[0];
					Y-= pasteOffsetCounter[0] * yOffset;
				}
			}
			else
			{	
				if( incrementOffset )
				{
					DateTime temp = Time;
					if( temp.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]) < maxTime && Y - ((pasteOffsetCounter[0]+1) * yOffset) > yMin)
					{
						pasteOffsetCounter[0]++;
						// In time mode the step to the right is the counter times the chart's
						// estimated bar spacing in seconds, bounded by maxTime.
						Time = Time.AddSeconds(chartControl.estimatedFutureBarTimeDiff * pasteOffsetCounter[0]);
						Y-= pasteOffsetCounter[0] * yOffset;
					}
				}
			}
		}
		
		internal RectangleF GetBounds(ChartControl chartControl)
		{
			using(GraphicsPath gp = new GraphicsPath())
			{
				float textHeight = Font.GetHeight();
				ChartPanel panel = chartControl.Panels[Panel];
				
				int x = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
				// The string is laid out with the font height as its size, at the anchor x and
				// vertically centred on the anchor value, matching where Plot draws it.
				gp.AddString(Text, Font.FontFamily, (int)Font.Style, textHeight, new Point(x, panel.GetYByValue(Y, this.ScaleJustification) - (int) (textHeight/2)), stringFormat);

				int heightStep = (int)(textHeight/14);
				// Split always returns at least one element, so single-line text subtracts
				// nothing. With a text height of 14, heightStep is 1, and three lines subtract
				// (3-1)*1*2 = 4 pixels.
				int subtractHeight = (this.text.Split('\n').Length == 0) ? 0 :((this.text.Split('\n').Length-1) * heightStep * 2);
				
				int penAdj = (int)(Pen.Width / 2);
				
				// some (variable) fudging is required for actual visual accuracy
				RectangleF r = gp.GetBounds();
				// The box grows by half the pen width on each side so the border surrounds the
				// text, and it is raised by yPixelOffset to follow the shifted text.
				return new RectangleF(r.X - penAdj, r.Y - (Pen.Width / 2) - 1 - heightStep - yPixelOffset, r.Width + 1 + (penAdj * 2), r.Height + Pen.Width + 2 + penAdj - subtractHeight);
			}
		}
		
		protected internal override bool IsAnchorOnChart(DateTime firstTimeOnChart, DateTime lastTimeOnChart)
		{
			// Both ends are inclusive, so an anchor exactly at the first or last visible time
			// counts as on the chart.
			return firstTimeOnChart <= Time && Time <= lastTimeOnChart;
		}
	
		protected internal override bool IsAnchorOnChart(int firstBarOnChart, int lastBarOnChart)
		{
			return firstBarOnChart <= StartBar && StartBar <= lastBarOnChart;
		}
	
		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			RectangleF bounds = GetBounds(chartControl);
			// The hit test uses the same rectangle that Plot fills, with edges inclusive.
			return bounds.X <= x && x <= bounds.X + bounds.Width && bounds.Y <= y && y <= bounds.Y+bounds.Height;
		}
		
		internal override string Name
		{
			get { return "Text"; }
		}
		
		public int YPixelOffset
		{
			get {return this.yPixelOffset;}
			set {this.yPixelOffset = value;}
		}

		private int yPixelOffset;
		
        [XmlIgnore]
		public System.Drawing.Pen Pen
		{
			get{ return pen; }
			set{ pen = Gui.Globals.Clone(value); }
		}
		
		public SerializablePen PenSerializable 
		{
			get {return SerializablePen.FromPen(Pen); }
			set {Pen = SerializablePen.ToPen(value); }
		}

		protected internal	override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			ChartPanel panel = chartControl.Panels[Panel];
			RectangleF bounds = GetBounds(chartControl);

			// The fill is skipped when the brush is transparent, and the border is skipped when
			// the pen width is 0.
			if (brush.Color.A > 0)
				graphics.FillRectangle(brush, (int) bounds.X, (int) bounds.Y, (int) bounds.Width, (int) bounds.Height);
			if (Pen.Width > 0)
				graphics.DrawRectangle(Pen, (int) bounds.X, (int) bounds.Y, (int) bounds.Width, (int) bounds.Height);

			int x = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
			// The text is centred on the anchor value and then raised by yPixelOffset, the same
			// shift that GetBounds applies.
			graphics.DrawString(text, font, textBrush, x, panel.GetYByValue(Y, this.ScaleJustification) - (int) (font.GetHeight()/2) - this.yPixelOffset, stringFormat);
			
			if (outline)
			{
				// In outline mode, a 6x6 handle is drawn centred on each corner of the box.
				SolidBrush outlineBrush = new SolidBrush(Color.Black);
				graphics.FillRectangle(outlineBrush, bounds.X - 3,				bounds.Y - 3,					6, 6);
                graphics.FillRectangle(outlineBrush, bounds.X - 3,				bounds.Y + bounds.Height - 3,	6, 6);
				graphics.FillRectangle(outlineBrush, bounds.X + bounds.Width - 3, bounds.Y - 3,					6, 6);
				graphics.FillRectangle(outlineBrush, bounds.X + bounds.Width - 3, bounds.Y + bounds.Height - 3, 6, 6);
				outlineBrush.Dispose();
			}
		}	
		
		internal	override void	SetAnchorsInXml(XmlDocument doc, ChartControl chartControl)
		{
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartY"));
			// This counterpart of GetAnchorsFromXml writes all three anchors, so either axis mode
			// can restore the object.
			doc[Cbi.Globals.ProductName]["Anchors"]["StartY"].InnerText = Y.ToString();

			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("Time"));
			doc[Cbi.Globals.ProductName]["Anchors"]["Time"].InnerText = Time.ToString(CultureInfo.InvariantCulture);
			
			doc[Cbi.Globals.ProductName]["Anchors"].AppendChild(doc.CreateElement("StartBarDouble"));
			doc[Cbi.Globals.ProductName]["Anchors"]["StartBarDouble"].InnerText = startBarDouble.ToString(CultureInfo.InvariantCulture);
		}
		
		public string	Text
		{
			get{ return text; }
			set{ text = value; }
		}
		
		public override string ToString()
		{
			return String.Format("Name='{0}' Time='{1}' StartBar='{2}' StartY='{3:F2}'", Name, Time, StartBar, Y);
		}

	}
	#endregion
	
	#region ChartTextFixed
	public class ChartTextFixed : ChartText, IDrawObject, ITextFixed
	{
		private bool			autoTextColor;
		private float			textHeight;
		private float			textWidth;

		public bool AutoTextColor
		{
			get {return autoTextColor;}
			set {autoTextColor = value;}
		}
		
		private TextPosition	textPosition = TextPosition.BottomRight;

		/// <summary>
		/// The bar and value anchor of 0 and 0 is not used by this class's Plot. Near alignment
		/// makes x the left edge of the text, and the label cannot be selected.
		/// </summary>
		public ChartTextFixed(int panel, string pText, TextPosition pTextPosition) : base(panel, false, pText, 0, 0)
		{
			textPosition = pTextPosition;
			stringFormat.Alignment = StringAlignment.Near;
			Selectable = false;
		}
		
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			ChartPanel panel = chartControl.Panels[Panel];
			
			// Font is compared by reference, and the Font setter always stores a clone, so any
			// font assignment causes a new measurement. Empty text keeps the last measured size.
			if (text != "" && (text != saveText || font != saveFont))
			{
				SizeF stringSize = graphics.MeasureString(text, font);
				textWidth = stringSize.Width;
				textHeight = stringSize.Height;
				saveText = text;
				saveFont = font;
			}
				
			// Left positions sit 5 pixels inside CanvasLeft, and Center centres the text on the
			// canvas. Any other position sits 5 pixels inside CanvasRight. For example, with a
			// canvas from 0 to 500 and a width of 100, Center gives 200.
			int x = (int) (textPosition == TextPosition.TopLeft ? chartControl.CanvasLeft + 5 : textPosition == TextPosition.BottomLeft ? chartControl.CanvasLeft + 5 : textPosition == TextPosition.Center ? (chartControl.CanvasLeft + chartControl.CanvasRight) / 2 - textWidth / 2 : chartControl.CanvasRight - textWidth - 5);
			// Top positions sit 25 pixels below the top of the panel, and Center centres the text
			// vertically. Any other position puts the text flush with the bottom of the panel.
			int y = (int) (textPosition == TextPosition.TopLeft ? panel.Y + 25 : textPosition == TextPosition.TopRight ? panel.Y + 25 : textPosition == TextPosition.Center ? panel.Y + panel.bounds.Height / 2 - textHeight / 2 : panel.Y + panel.bounds.Height - textHeight);
			RectangleF textArea = new RectangleF(x, y, textWidth, textHeight);

			Color c = brush.Color;
			if (c.A > 0)
				graphics.FillRectangle(brush, (int) textArea.X, (int) textArea.Y, (int) textArea.Width, (int) textArea.Height);
			if (Pen.Width > 0)
				graphics.DrawRectangle(Pen, (int) textArea.X, (int) textArea.Y, (int) textArea.Width, (int) textArea.Height);

			// This changes textBrush in place, overriding TextColor: black on backgrounds with
			// brightness 0.5 or more, white on darker ones.
			if (AutoTextColor)
				textBrush.Color = (chartControl.BackColor.GetBrightness() >= 0.5) ? Color.Black : Color.White;
			
			graphics.DrawString(text, font, textBrush, x, y, stringFormat);
		}

		public TextPosition TextPosition
		{
			get{ return textPosition; }
			set{ textPosition = value; }
		}
	}
	#endregion
}
