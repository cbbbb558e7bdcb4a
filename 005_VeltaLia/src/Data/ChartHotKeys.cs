/*
 * Holds the keyboard shortcuts for chart commands and drawing tools as int-encoded Keys
 * combinations, each exposed as a property that a property grid can show and edit. Every property
 * reads and writes one private field, and its attributes set its category, its label, a converter
 * and an editor for key combinations. Fields start at built-in defaults or at zero. Clone builds a
 * fresh instance and overwrites its values through CopyTo, and ToString joins the strings that
 * KeyConverter.GetHotKeys returns for this instance. Nothing here checks that a value is a valid
 * key or that two properties hold different combinations.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Summary description for ChartHotKeys.
	/// </summary>
	[TypeConverter(typeof(HotKeyConverter))]
	public class ChartHotKeys : ICloneable
	{
		#region Details
		/// <summary>
		/// Each binding is a Windows Forms Keys value cast to int. The low 16 bits hold the key
		/// code and the modifier flags sit above them, so OR-ing combines them: Control (0x20000) |
		/// F (0x46) gives 0x20046, or 131142. The defaults below are all distinct, but the setters
		/// accept any int without checking for clashes.
		/// </summary>
		private int dataSeries   		    = (int) (Keys.Control | Keys.F);
		private int indicators       	    = (int) (Keys.Control | Keys.I);
		private int strategies       	    = (int) (Keys.Control | Keys.S);
		/// <summary>
		/// Casting each operand before the OR gives the same int as casting the OR result: Control
		/// (131072) | F3 (114) is 131186 either way. Print, EmailImage, Properties, Pointer,
		/// CrossHair and the bar spacing and width fields use the same form.
		/// </summary>
		private int ruler			        = (int) Keys.Control | (int) Keys.F3;
		private int line					= (int) Keys.F2;
		private int ray						= (int) Keys.F3;
		private int extendedLine			= (int) Keys.F4;
		private int arrowLine               = (int) (Keys.Control | Keys.F2);
		private int horizontalLine			= (int) Keys.F6;
		private int verticalLine			= (int) Keys.F7;
		/// <summary>
		/// One function key can carry up to three bindings through the Control and Alt bits. F8,
		/// for example, is plain for Fibonacci Retracements, Control for Andrew's Pitchfork and Alt
		/// for Triangle Up.
		/// </summary>
		private int fibonacciRetracements	= (int) Keys.F8;
		private int fibonacciExtensions		= (int) Keys.F9;
		private int fibonacciTimeExtensions	= (int) Keys.F10;
		private int fibonacciCircle			= (int) Keys.F11;
		private int andrewsPitchfork		= (int) (Keys.Control | Keys.F8); 
		private int gannFan					= (int) (Keys.Control | Keys.F9);
		private int regressionChannel		= (int) (Keys.Control | Keys.F10);
		/// <summary>
		/// D2 is the digit 2 key on the main row, not NumPad2, so this default is Control+2.
		/// </summary>
		private int trendChannel            = (int) (Keys.Control | Keys.D2);
		private int ellipse					= (int) (Keys.Control | Keys.F11);
		private int rectangle				= (int) (Keys.Control | Keys.F12); 
		private int triangle                = (int) (Keys.Control | Keys.F6);
		private int arc				        = (int) (Keys.Control | Keys.F7);
		/// <summary>
		/// Plain F12 goes to Text while Control+F12 goes to Rectangle, and the modifier bit keeps
		/// the two ints apart (123 versus 131195).
		/// </summary>
		private int text     				= (int) Keys.F12;
		/// <summary>
		/// The marker shapes use the Alt flag (0x40000), so Alt+F2 here differs from Line (F2) and
		/// ArrowLine (Control+F2) only in its high bits.
		/// </summary>
		private int arrowUp     			= (int) (Keys.Alt | Keys.F2);
		private int arrowDown     			= (int) (Keys.Alt | Keys.F3);
		private int diamond     			= (int) (Keys.Alt | Keys.F5);
		private int dot     				= (int) (Keys.Alt | Keys.F6);
		private int square     				= (int) (Keys.Alt | Keys.F7);
		private int triangleUp     			= (int) (Keys.Alt | Keys.F8);
		private int triangleDown     		= (int) (Keys.Alt | Keys.F9);
		private int zoomIn                  = (int) (Keys.Control | Keys.Z);
		private int zoomOut				    = (int) (Keys.Control | Keys.O);
		private int showDataBox				= (int) (Keys.Control | Keys.D);
		/// <summary>
		/// Three parts combine here: Control | Shift | R is 0x20000 + 0x10000 + 0x52, or 196690,
		/// which stays distinct from Pointer's Control+R (131154).
		/// </summary>
		private int reloadAllHistoricalData = (int) (Keys.Control | Keys.Shift | Keys.R);
		private int reloadNinjaScript      	= (int) Keys.F5; 
		private int print          			= (int) Keys.Control | (int) Keys.P;
		private int emailImage              = (int) Keys.Control | (int) Keys.M;
		/// <summary>
		/// This field has no initializer, so it starts at 0, the value of Keys.None. The same holds
		/// for RemoveDrawingObjects and the chart trader, scrollbar, toolbar, snap mode and draw
		/// mode fields, and they keep 0 until a setter or CopyTo writes them.
		/// </summary>
		private int saveAsImage;
		private int properties     			= (int) Keys.Control | (int) Keys.T;
		private int pointer        			= (int) Keys.Control | (int) Keys.R;
		private int crossHair      			= (int) Keys.Control | (int) Keys.Q;
		private int removeDrawingObjects;
		private int globalCrossHair		    = (int) (Keys.Control | Keys.G);
		/// <summary>
		/// The spacing pair and the width pair share the Down and Up arrow codes and differ only in
		/// the Control or Alt bit: Control+Down is 131112 and Alt+Down is 262184.
		/// </summary>
		private int barSpacingPlus     		= (int) Keys.Control | (int) Keys.Down;
		private int barSpacingMinus			= (int) Keys.Control | (int) Keys.Up;
		private int barWidthPlus     		= (int) Keys.Alt     | (int) Keys.Down;
		private int barWidthMinus			= (int) Keys.Alt     | (int) Keys.Up;
		private int showChartTrader;
		private int showScrollbar;
		private int showToolbar;
		private int snapModeBar;
		private int snapModeBarAndPrice;
		private int snapModeDisabled;
		private int snapModePrice;
		private int stayInDrawMode;
		#endregion
		#region Details Additional
		/// <summary>
		/// Every browsable property carries the same attributes besides Category and DisplayName.
		/// KeyConverter is the converter the grid uses for the int's text form, KeyEditor is the
		/// UITypeEditor it opens to edit the value, and RefreshProperties.All makes the grid
		/// re-query every property after a change. Categories differ only in their count of
		/// carriage returns, and under an ordinal sort "\r" comes before "\r\r" because it is a
		/// prefix of it.
		/// </summary>
		[Category("\r")]
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\r\r\r\r\rData Series...")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int DataSeries
		{
			get { return dataSeries; }
			set { dataSeries = value; }
		}
		/// <summary>
		/// Within a category, more leading carriage returns on a DisplayName put it earlier under
		/// an ordinal sort, because '\r' (13) is below any letter. With twelve of them Data Series
		/// comes ahead of Indicators and Strategies, which have none and fall back to plain
		/// alphabetical order.
		/// </summary>
		[Category("\r")]
		[VeltaLia.Gui.Design.DisplayName("Indicators...")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Indicators
		{
			get { return indicators; }
			set { indicators = value; }
		}
		[Category("\r")]
		[VeltaLia.Gui.Design.DisplayName("Strategies...")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		public int Strategies
		{
			get { return strategies; }
			set { strategies = value; }
		}
		/// <summary>
		/// Ruler's ten carriage returns place it after the five snap mode and draw mode entries,
		/// which share this category with eleven, and before Line and Ray, which have nine.
		/// </summary>
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\r\r\rRuler")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Ruler
		{
			get { return ruler; }
			set { ruler = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\r\rLine")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Line
		{
			get { return line; }
			set { line = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\r\rRay")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Ray
		{
			get { return ray; }
			set { ray = value; }
		}
		/// <summary>
		/// Extended Line has eight carriage returns and so comes before Arrow Line, Horizontal Line
		/// and Vertical Line, which have seven each and order among themselves by their visible
		/// text.
		/// </summary>
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\rExtended Line")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ExtendedLine
		{
			get { return extendedLine; }
			set { extendedLine = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\rArrow Line")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ArrowLine
		{
			get { return arrowLine; }
			set { arrowLine = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\rHorizontal Line")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int HorizontalLine
		{
			get { return horizontalLine; }
			set { horizontalLine = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\rVertical Line")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int VerticalLine
		{
			get { return verticalLine; }
			set { verticalLine = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\rFibonacci Retracement")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int FibonacciRetracements
		{
			get { return fibonacciRetracements; }
			set { fibonacciRetracements = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\rFibonacci Extension")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int FibonacciExtensions
		{
			get { return fibonacciExtensions; }
			set { fibonacciExtensions = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\rFibonacci Time Extension")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int FibonacciTimeExtensions
		{
			get { return fibonacciTimeExtensions; }
			set { fibonacciTimeExtensions = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\rFibonacci Circle")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int FibonacciCircle
		{
			get { return fibonacciCircle; }
			set { fibonacciCircle = value; }
		}
		/// <summary>
		/// Andrew's Pitchfork, Gann Fan, Regression Channel and Trend Channel each have three
		/// carriage returns, so they follow Fibonacci Circle's four and appear alphabetically among
		/// themselves.
		/// </summary>
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\rAndrew's Pitchfork")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int AndrewsPitchfork
		{
			get { return andrewsPitchfork; }
			set { andrewsPitchfork = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\rGann Fan")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int GannFan
		{
			get { return gannFan; }
			set { gannFan = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\rRegression Channel")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int RegressionChannel
		{
			get { return regressionChannel; }
			set { regressionChannel = value; }
		}
		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("\r\r\rTrend Channel")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int TrendChannel
		{
			get { return trendChannel; }
			set { trendChannel = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\rEllipse")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Ellipse
		{
			get { return ellipse; }
			set { ellipse = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\rRectangle")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Rectangle
		{
			get { return rectangle; }
			set { rectangle = value; }
		}
		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("\r\rTriangle")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Triangle
		{
			get { return triangle; }
			set { triangle = value; }
		}
		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("\rArc")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Arc
		{
			get { return arc; }
			set { arc = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\rText")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Text
		{
			get { return text; }
			set { text = value; }
		}
		/// <summary>
		/// With no leading carriage return, Remove Drawing Objects sorts last in this category,
		/// after Arc and Text, which have one each. Its field starts at 0 because it has no
		/// initializer.
		/// </summary>
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("Remove Drawing Objects")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int RemoveDrawingObjects
		{
			get { return removeDrawingObjects; }
			set { removeDrawingObjects = value; }
		}
		
		/// <summary>
		/// Browsable(false) keeps this out of the grid. The setter discards its value and no other
		/// code writes zoomIn, so this always returns the initializer's Control+Z (131162).
		/// </summary>
		[Browsable(false)]
		public int ZoomIn
		{
			get { return zoomIn; }
			// Assignments, including the one in CopyTo, are accepted and have no effect.
			set { }
		}
		/// <summary>
		/// Like ZoomIn, this is hidden from the grid and fixed at Control+O (131151), because its
		/// setter is empty.
		/// </summary>
		[Browsable(false)]
		public int ZoomOut
		{
			get { return zoomOut; }
			set { }
		}

				
		/// <summary>
		/// This category holds the Alt-bound marker shapes. Arrow Up's two carriage returns put it
		/// first and Triangle Down's none put it last, and the five entries with one carriage
		/// return sort alphabetically between them.
		/// </summary>
		[Category("\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\rArrow Up")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ArrowUp
		{
			get { return arrowUp; }
			set { arrowUp = value; }
		}
		[Category("\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\rArrow Down")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ArrowDown
		{
			get { return arrowDown; }
			set { arrowDown = value; }
		}
		[Category("\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\rDiamond")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Diamond
		{
			get { return diamond; }
			set { diamond = value; }
		}
		[Category("\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\rDot")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Dot
		{
			get { return dot; }
			set { dot = value; }
		}
		[Category("\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\rSquare")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Square
		{
			get { return square; }
			set { square = value; }
		}
		[Category("\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\rTriangle Up")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int TriangleUp
		{
			get { return triangleUp; }
			set { triangleUp = value; }
		}
		[Category("\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("Triangle Down")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int TriangleDown
		{
			get { return triangleDown; }
			set { triangleDown = value; }
		}  
		
		/// <summary>
		/// This category orders Show Data Box (five carriage returns), then the two Reload entries
		/// (four each, alphabetical), then Print (three), Email Image (two) and Save As Image
		/// (one), and finally Properties (none).
		/// </summary>
		[Category("\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\rShow Data Box")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ShowDataBox
		{
			get { return showDataBox; }
			set { showDataBox = value; }
		}
		[Category("\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\rReload All Historical Data")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ReloadAllHistoricalData
		{
			get { return reloadAllHistoricalData; }
			set { reloadAllHistoricalData = value; }
		}
		[Category("\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\rReload NinjaScript")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ReloadNinjaScript
		{
			get { return reloadNinjaScript; }
			set { reloadNinjaScript = value; }
		}
		[Category("\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\rPrint...")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Print
		{
			get { return print; }
			set { print = value; }
		}
		[Category("\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\rEmail Image...")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int EmailImage
		{
			get { return emailImage; }
			set { emailImage = value; }
		}
		/// <summary>
		/// The backing field has no initializer, so this returns 0 (Keys.None) until a value is
		/// set.
		/// </summary>
		[Category("\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\rSave As Image...")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int SaveAsImage
		{
			get { return saveAsImage; }
			set { saveAsImage = value; }
		}
		[Category("\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("Properties")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Properties
		{
			get { return properties; }
			set { properties = value; }
		}
		/// <summary>
		/// Pointer leads this category with one carriage return, and Cross Hair and Global Cross
		/// Hair have none and sort by their text.
		/// </summary>
		[Category("\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\rPointer")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int Pointer
		{
			get { return pointer; }
			set { pointer = value; }
		}
		[Category("\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("Cross Hair")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int CrossHair
		{
			get { return crossHair; }
			set { crossHair = value; }
		}
		[Category("\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("Global Cross Hair")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int GlobalCrossHair
		{
			get { return globalCrossHair; }
			set { globalCrossHair = value; }
		}
		/// <summary>
		/// The counts 3, 2, 1 and 0 order Bar Spacing +, Bar Spacing -, Bar Width + and Bar Width -
		/// in that sequence.
		/// </summary>
		[Category("\r\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\rBar Spacing +")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int BarSpacingPlus
		{
			get { return barSpacingPlus; }
			set { barSpacingPlus = value; }
		}
		[Category("\r\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\rBar Spacing -")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int BarSpacingMinus
		{
			get { return barSpacingMinus; }
			set { barSpacingMinus = value; }
		}
		[Category("\r\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\rBar Width +")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int BarWidthPlus
		{
			get { return barWidthPlus; }
			set { barWidthPlus = value; }
		}
		[Category("\r\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("Bar Width -")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int BarWidthMinus
		{
			get { return barWidthMinus; }
			set { barWidthMinus = value; }
		}
		/// <summary>
		/// These three entries have no leading carriage returns and fields that start at 0, so they
		/// sort alphabetically: Chart Trader, Scrollbar, Toolbar.
		/// </summary>
		[Category("\r\r\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("Show Chart Trader")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ShowChartTrader
		{
			get { return showChartTrader; }
			set { showChartTrader = value; }
		}
		[Category("\r\r\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("Show Scrollbar")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ShowScrollbar
		{
			get { return showScrollbar; }
			set { showScrollbar = value; }
		}
		[Category("\r\r\r\r\r\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("Show Toolbar")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int ShowToolbar
		{
			get { return showToolbar; }
			set { showToolbar = value; }
		}
		/// <summary>
		/// The snap mode and draw mode properties are declared last, but they use category "\r\r"
		/// with eleven leading carriage returns. Under an ordinal sort that lists them at the top
		/// of the drawing tool group, ahead of Ruler, and among themselves they sort by visible
		/// text.
		/// </summary>
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\r\r\r\rSnap Mode - Bar")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int SnapModeBar
		{
			get { return snapModeBar; }
			set { snapModeBar = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\r\r\r\rSnap Mode - Bar And Price")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int SnapModeBarAndPrice
		{
			get { return snapModeBarAndPrice; }
			set { snapModeBarAndPrice = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\r\r\r\rSnap Mode - Disabled")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int SnapModeDisabled
		{
			get { return snapModeDisabled; }
			set { snapModeDisabled = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\r\r\r\rSnap Mode - Price")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int SnapModePrice
		{
			get { return snapModePrice; }
			set { snapModePrice = value; }
		}
		[Category("\r\r")] 
		[VeltaLia.Gui.Design.DisplayName("\r\r\r\r\r\r\r\r\r\r\rStay In Draw Mode")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)] 
		public int StayInDrawMode
		{
			get { return stayInDrawMode; }
			set { stayInDrawMode = value; }
		} 
		#endregion
		
		#region CLONE
		/// <summary>
		/// Clone builds a new instance whose fields start at the declared defaults, then lets
		/// CopyTo overwrite them. All state is int fields, so later changes to the copy or to this
		/// instance do not affect each other.
		/// </summary>
		public object Clone()
		{
			ChartHotKeys hotKeys = new ChartHotKeys();
			// Without this call the clone would hold the defaults rather than this instance's
			// current bindings.
			CopyTo(hotKeys);
			
			return hotKeys;
		}

		/// <summary>
		/// This method copies all properties to a target object. It is using for performing faster clones.
		/// </summary>
		/// <param name="hotKeys"></param>
		public void CopyTo(ChartHotKeys hotKeys)
		{
			// Values go through the public properties, not the fields, so each passes through its
			// setter. The assignments are independent and their order does not matter. A null
			// target throws NullReferenceException here before anything is written, and passing
			// this instance copies each value onto itself.
			hotKeys.DataSeries = DataSeries;
			hotKeys.Indicators = Indicators;
			hotKeys.Strategies = Strategies;
			// Every property of the class appears exactly once in this list, the snap mode and
			// draw mode ones included even though they are declared last. A new property needs its
			// own line here, or clones will keep its default.
			hotKeys.SnapModeBar = SnapModeBar;
			hotKeys.SnapModeBarAndPrice = SnapModeBarAndPrice;
			hotKeys.SnapModeDisabled = SnapModeDisabled;
			hotKeys.SnapModePrice = SnapModePrice;
			hotKeys.StayInDrawMode = StayInDrawMode;
			hotKeys.Ruler = Ruler;
			hotKeys.Line = Line;
			hotKeys.Ray = Ray;
			hotKeys.ExtendedLine = ExtendedLine;
			hotKeys.ArrowLine = ArrowLine;
			hotKeys.HorizontalLine = HorizontalLine;
			hotKeys.VerticalLine = VerticalLine;
			// The space after the dot is legal C# and does not change which member is assigned.
			hotKeys. FibonacciRetracements = FibonacciRetracements;
			hotKeys. FibonacciExtensions = FibonacciExtensions;
			hotKeys. FibonacciTimeExtensions = FibonacciTimeExtensions;
			hotKeys. FibonacciCircle = FibonacciCircle;
			hotKeys. AndrewsPitchfork = AndrewsPitchfork;
			hotKeys. GannFan = GannFan;
			hotKeys. RegressionChannel = RegressionChannel;
			hotKeys. TrendChannel = TrendChannel;
			hotKeys. Ellipse = Ellipse;
			hotKeys.Rectangle = Rectangle;
			hotKeys.Triangle = Triangle;
			hotKeys.Arc = Arc;
			hotKeys.Text = Text;
			hotKeys.RemoveDrawingObjects = RemoveDrawingObjects;
			hotKeys.ArrowUp = ArrowUp;
			hotKeys.ArrowDown = ArrowDown;
			hotKeys.Diamond = Diamond;
			hotKeys.Dot = Dot;
			hotKeys.Square = Square;
			hotKeys.TriangleUp = TriangleUp;
			hotKeys.TriangleDown = TriangleDown;
			// These two writes reach empty setters, so the target keeps its own Control+Z and
			// Control+O. Those match this instance's values because neither can change.
			hotKeys.ZoomIn = ZoomIn;
			hotKeys.ZoomOut = ZoomOut;
			hotKeys.ShowDataBox = ShowDataBox;
			hotKeys.ReloadAllHistoricalData = ReloadAllHistoricalData;
			hotKeys.ReloadNinjaScript = ReloadNinjaScript;
			hotKeys.Print = Print;
			hotKeys.EmailImage = EmailImage;
			hotKeys.SaveAsImage = SaveAsImage ;
			hotKeys.Properties = Properties;
			hotKeys.Pointer = Pointer;
			hotKeys.CrossHair = CrossHair;
			hotKeys.GlobalCrossHair = GlobalCrossHair;
			hotKeys.BarSpacingPlus = BarSpacingPlus;
			hotKeys.BarSpacingMinus = BarSpacingMinus;
			hotKeys.BarWidthPlus = BarWidthPlus;
			hotKeys.BarWidthMinus = BarWidthMinus;
			hotKeys.ShowChartTrader = ShowChartTrader;
			hotKeys.ShowScrollbar = ShowScrollbar;
			hotKeys.ShowToolbar = ShowToolbar;
		}
	    #endregion
		/// <summary>
		/// Builds a one-line summary from the fixed prefix, followed by each string from
		/// KeyConverter.GetHotKeys with one space before it. If that sequence is empty, the result
		/// is just "Chart Hot Keys:".
		/// </summary>
		public override string ToString() 
		{
			string output = "Chart Hot Keys:";
			
			// The words appear in whatever order GetHotKeys yields them, and this loop adds no
			// sorting or filtering.
			foreach (string key in KeyConverter.GetHotKeys(this))
				output += " " + key;
			
			return output;
		}
	}
}
