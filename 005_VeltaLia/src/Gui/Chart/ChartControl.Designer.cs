#region Using declarations

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using VeltaLia.Data;

#endregion

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		#region Methods

		/// <summary>
		/// required by designer
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ChartControl));
			pnlChartTrader = new Panel();
			ctrChartTraderControl = new ChartTraderControl();
			scrChart = new HScrollBar();
			tsrTool = new ToolStrip();
			toolStripSeparator9 = new ToolStripSeparator();
			btnInstrument = new ToolStripDropDownButton();
			btnPeriod = new ToolStripDropDownButton();
			minToolStripMenuItem = new ToolStripMenuItem();
			minToolStripMenuItem1 = new ToolStripMenuItem();
			minToolStripMenuItem2 = new ToolStripMenuItem();
			minToolStripMenuItem3 = new ToolStripMenuItem();
			minToolStripMenuItem4 = new ToolStripMenuItem();
			minToolStripMenuItem5 = new ToolStripMenuItem();
			minToolStripMenuItem6 = new ToolStripMenuItem();
			minToolStripMenuItem7 = new ToolStripMenuItem();
			toolStripSeparator5 = new ToolStripSeparator();
			dailyToolStripMenuItem = new ToolStripMenuItem();
			weeklyToolStripMenuItem = new ToolStripMenuItem();
			monthlyToolStripMenuItem = new ToolStripMenuItem();
			yearlyToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparator1 = new ToolStripSeparator();
			btnChartStyle = new ToolStripDropDownButton();
			mnuBox = new ToolStripMenuItem();
			mnuCandleStick = new ToolStripMenuItem();
			mnuOhlc = new ToolStripMenuItem();
			mnuLineOnClose = new ToolStripMenuItem();
			mnuHiLoBars = new ToolStripMenuItem();
			toolStripSeparator4 = new ToolStripSeparator();
			mnuSpacingPlus = new ToolStripMenuItem();
			mnuSpacingMinus = new ToolStripMenuItem();
			mnuWidthPlus = new ToolStripMenuItem();
			mnuBarWidth = new ToolStripMenuItem();
			btnDraw = new ToolStripDropDownButton();
			mnuSnapMode = new ToolStripMenuItem();
			mnuSnapModeDisabled = new ToolStripMenuItem();
			mnuSnapModeBar = new ToolStripMenuItem();
			mnuSnapModePrice = new ToolStripMenuItem();
			mnuSnapModeBarAndPrice = new ToolStripMenuItem();
			mnuStayInDrawMode = new ToolStripMenuItem();
			mnuRuler = new ToolStripMenuItem();
			toolStripSeparator10 = new ToolStripSeparator();
			mnuLine = new ToolStripMenuItem();
			mnuRay = new ToolStripMenuItem();
			mnuExtendedLine = new ToolStripMenuItem();
			mnuArrowLine = new ToolStripMenuItem();
			mnuHorizontalLine = new ToolStripMenuItem();
			mnuVerticalLine = new ToolStripMenuItem();
			toolStripSeparator8 = new ToolStripSeparator();
			mnuFibonacciRetracements = new ToolStripMenuItem();
			mnuFibonacciExtensions = new ToolStripMenuItem();
			mnuFibonacciTimeExtension = new ToolStripMenuItem();
			mnuFibonacciCircle = new ToolStripMenuItem();
			toolStripSeparator6 = new ToolStripSeparator();
			mnuAndrewsPitchfork = new ToolStripMenuItem();
			mnuGannFan = new ToolStripMenuItem();
			regressionChannel = new ToolStripMenuItem();
			toolStripSeperator9 = new ToolStripSeparator();
			mmnuEllipse = new ToolStripMenuItem();
			mnuRectangle = new ToolStripMenuItem();
			mnuTriangle = new ToolStripMenuItem();
			mnuArc = new ToolStripMenuItem();
			mnuText = new ToolStripMenuItem();
			mnuChartMarker = new ToolStripMenuItem();
			mnuArrowUp = new ToolStripMenuItem();
			mnuArrowDown = new ToolStripMenuItem();
			mnuDiamond = new ToolStripMenuItem();
			mnuDot = new ToolStripMenuItem();
			mnuSquare = new ToolStripMenuItem();
			mnuTriangleUp = new ToolStripMenuItem();
			mnuTriangleDown = new ToolStripMenuItem();
			toolStripSeparator7 = new ToolStripSeparator();
			mnuRemoveAllDrawObjects = new ToolStripMenuItem();
			btnZoomIn = new ToolStripButton();
			btnZoomOut = new ToolStripButton();
			toolStripSeparator2 = new ToolStripSeparator();
			btnCursor = new ToolStripDropDownButton();
			mnuPointer = new ToolStripMenuItem();
			mnuCrossHair = new ToolStripMenuItem();
			mnuGlobalCrossHair = new ToolStripMenuItem();
			btnDataBox = new ToolStripButton();
			toolStripSeparator3 = new ToolStripSeparator();
			btnChartTrader = new ToolStripButton();
			btnDataSeries = new ToolStripButton();
			btnIndicators = new ToolStripButton();
			btnStrategies = new ToolStripButton();
			btnProperties = new ToolStripButton();
			pnlChart = new ChartCanvas();
			mnuTrendChannel = new ToolStripMenuItem();
			pnlChartTrader.SuspendLayout();
			tsrTool.SuspendLayout();
			SuspendLayout();
			// 
			// pnlChartTrader
			// 
			pnlChartTrader.BackColor = SystemColors.Control;
			pnlChartTrader.BorderStyle = BorderStyle.Fixed3D;
			pnlChartTrader.Controls.Add(ctrChartTraderControl);
			pnlChartTrader.Dock = DockStyle.Right;
			pnlChartTrader.Location = new Point(512, 25);
			pnlChartTrader.Name = "pnlChartTrader";
			pnlChartTrader.Size = new Size(168, 503);
			pnlChartTrader.TabIndex = 3;
			pnlChartTrader.Visible = false;
			// 
			// ctrChartTraderControl
			// 
			ctrChartTraderControl.Account = null;
			ctrChartTraderControl.BackColor = SystemColors.Control;
			ctrChartTraderControl.Dock = DockStyle.Fill;
			ctrChartTraderControl.Instrument = null;
			ctrChartTraderControl.Location = new Point(0, 0);
			ctrChartTraderControl.Name = "ctrChartTraderControl";
			ctrChartTraderControl.Size = new Size(164, 499);
			ctrChartTraderControl.Strategy = null;
			ctrChartTraderControl.TabIndex = 2;
			ctrChartTraderControl.VisibleChanged += OnChartTraderVisibleChanged;
			// 
			// scrChart
			// 
			scrChart.Dock = DockStyle.Bottom;
			scrChart.Location = new Point(0, 504);
			scrChart.Name = "scrChart";
			scrChart.Size = new Size(512, 24);
			scrChart.TabIndex = 4;
			scrChart.Scroll += OnScroll;
			// 
			// tsrTool
			// 
			tsrTool.Items.AddRange(new ToolStripItem[] { toolStripSeparator9, btnInstrument, btnPeriod, toolStripSeparator1, btnChartStyle, btnDraw, btnZoomIn, btnZoomOut, toolStripSeparator2, btnCursor, btnDataBox, toolStripSeparator3, btnChartTrader, btnDataSeries, btnIndicators, btnStrategies, btnProperties });
			tsrTool.Location = new Point(0, 0);
			tsrTool.Name = "tsrTool";
			tsrTool.Size = new Size(680, 25);
			tsrTool.TabIndex = 5;
			// 
			// toolStripSeparator9
			// 
			toolStripSeparator9.Name = "toolStripSeparator9";
			toolStripSeparator9.Size = new Size(6, 25);
			// 
			// btnInstrument
			// 
			btnInstrument.DisplayStyle = ToolStripItemDisplayStyle.Text;
			btnInstrument.Image = ((Image)(resources.GetObject("btnInstrument.Image")));
			btnInstrument.ImageTransparentColor = Color.Magenta;
			btnInstrument.Name = "btnInstrument";
			btnInstrument.Size = new Size(94, 22);
			btnInstrument.Text = "Instrument";
			// 
			// btnPeriod
			// 
			btnPeriod.DisplayStyle = ToolStripItemDisplayStyle.Text;
			btnPeriod.DropDownItems.AddRange(new ToolStripItem[] { minToolStripMenuItem, minToolStripMenuItem1, minToolStripMenuItem2, minToolStripMenuItem3, minToolStripMenuItem4, minToolStripMenuItem5, minToolStripMenuItem6, minToolStripMenuItem7, toolStripSeparator5, dailyToolStripMenuItem, weeklyToolStripMenuItem, monthlyToolStripMenuItem, yearlyToolStripMenuItem });
			btnPeriod.Image = ((Image)(resources.GetObject("btnPeriod.Image")));
			btnPeriod.ImageTransparentColor = Color.Magenta;
			btnPeriod.Name = "btnPeriod";
			btnPeriod.Size = new Size(56, 22);
			btnPeriod.Text = "1 Min";
			btnPeriod.ToolTipText = "Data series";
			// 
			// minToolStripMenuItem
			// 
			minToolStripMenuItem.Name = "minToolStripMenuItem";
			minToolStripMenuItem.Size = new Size(142, 22);
			minToolStripMenuItem.Text = "&1 Min";
			minToolStripMenuItem.Click += OnIntervalSelect;
			// 
			// minToolStripMenuItem1
			// 
			minToolStripMenuItem1.Name = "minToolStripMenuItem1";
			minToolStripMenuItem1.Size = new Size(142, 22);
			minToolStripMenuItem1.Text = "&2 Min";
			minToolStripMenuItem1.Click += OnIntervalSelect;
			// 
			// minToolStripMenuItem2
			// 
			minToolStripMenuItem2.Name = "minToolStripMenuItem2";
			minToolStripMenuItem2.Size = new Size(142, 22);
			minToolStripMenuItem2.Text = "&3 Min";
			minToolStripMenuItem2.Click += OnIntervalSelect;
			// 
			// minToolStripMenuItem3
			// 
			minToolStripMenuItem3.Name = "minToolStripMenuItem3";
			minToolStripMenuItem3.Size = new Size(142, 22);
			minToolStripMenuItem3.Text = "&5 Min";
			minToolStripMenuItem3.Click += OnIntervalSelect;
			// 
			// minToolStripMenuItem4
			// 
			minToolStripMenuItem4.Name = "minToolStripMenuItem4";
			minToolStripMenuItem4.Size = new Size(142, 22);
			minToolStripMenuItem4.Text = "1&0 Min";
			minToolStripMenuItem4.Click += OnIntervalSelect;
			// 
			// minToolStripMenuItem5
			// 
			minToolStripMenuItem5.Name = "minToolStripMenuItem5";
			minToolStripMenuItem5.Size = new Size(142, 22);
			minToolStripMenuItem5.Text = "15 Min";
			minToolStripMenuItem5.Click += OnIntervalSelect;
			// 
			// minToolStripMenuItem6
			// 
			minToolStripMenuItem6.Name = "minToolStripMenuItem6";
			minToolStripMenuItem6.Size = new Size(142, 22);
			minToolStripMenuItem6.Text = "30 Min";
			minToolStripMenuItem6.Click += OnIntervalSelect;
			// 
			// minToolStripMenuItem7
			// 
			minToolStripMenuItem7.Name = "minToolStripMenuItem7";
			minToolStripMenuItem7.Size = new Size(142, 22);
			minToolStripMenuItem7.Text = "&60 Min";
			minToolStripMenuItem7.Click += OnIntervalSelect;
			// 
			// toolStripSeparator5
			// 
			toolStripSeparator5.Name = "toolStripSeparator5";
			toolStripSeparator5.Size = new Size(139, 6);
			// 
			// dailyToolStripMenuItem
			// 
			dailyToolStripMenuItem.Name = "dailyToolStripMenuItem";
			dailyToolStripMenuItem.Size = new Size(142, 22);
			dailyToolStripMenuItem.Text = "&Daily";
			dailyToolStripMenuItem.Click += OnIntervalSelect;
			// 
			// weeklyToolStripMenuItem
			// 
			weeklyToolStripMenuItem.Name = "weeklyToolStripMenuItem";
			weeklyToolStripMenuItem.Size = new Size(142, 22);
			weeklyToolStripMenuItem.Text = "&Weekly";
			weeklyToolStripMenuItem.Click += OnIntervalSelect;
			// 
			// monthlyToolStripMenuItem
			// 
			monthlyToolStripMenuItem.Name = "monthlyToolStripMenuItem";
			monthlyToolStripMenuItem.Size = new Size(142, 22);
			monthlyToolStripMenuItem.Text = "&Monthly";
			monthlyToolStripMenuItem.Click += OnIntervalSelect;
			// 
			// yearlyToolStripMenuItem
			// 
			yearlyToolStripMenuItem.Name = "yearlyToolStripMenuItem";
			yearlyToolStripMenuItem.Size = new Size(142, 22);
			yearlyToolStripMenuItem.Text = "&Yearly";
			yearlyToolStripMenuItem.Click += OnIntervalSelect;
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new Size(6, 25);
			// 
			// btnChartStyle
			// 
			btnChartStyle.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnChartStyle.DropDownItems.AddRange(new ToolStripItem[] { mnuBox, mnuCandleStick, mnuOhlc, mnuLineOnClose, mnuHiLoBars, toolStripSeparator4, mnuSpacingPlus, mnuSpacingMinus, mnuWidthPlus, mnuBarWidth });
			btnChartStyle.Image = ((Image)(resources.GetObject("btnChartStyle.Image")));
			btnChartStyle.ImageTransparentColor = Color.Magenta;
			btnChartStyle.Name = "btnChartStyle";
			btnChartStyle.Size = new Size(29, 22);
			btnChartStyle.Text = "toolStripDropDownButton1";
			btnChartStyle.ToolTipText = "Bar style";
			// 
			// mnuBox
			// 
			mnuBox.Image = ((Image)(resources.GetObject("mnuBox.Image")));
			mnuBox.Name = "mnuBox";
			mnuBox.Size = new Size(183, 22);
			mnuBox.Text = "Box";
			mnuBox.ToolTipText = "Box";
			mnuBox.Click += new EventHandler(OnToolBar);
			// 
			// mnuCandleStick
			// 
			mnuCandleStick.Image = ((Image)(resources.GetObject("mnuCandleStick.Image")));
			mnuCandleStick.Name = "mnuCandleStick";
			mnuCandleStick.Size = new Size(183, 22);
			mnuCandleStick.Text = "Candlestick";
			mnuCandleStick.ToolTipText = "Candlestick";
			mnuCandleStick.Click += new EventHandler(OnToolBar);
			// 
			// mnuOhlc
			// 
			mnuOhlc.Image = ((Image)(resources.GetObject("mnuOhlc.Image")));
			mnuOhlc.Name = "mnuOhlc";
			mnuOhlc.Size = new Size(183, 22);
			mnuOhlc.Text = "&OHLC";
			mnuOhlc.ToolTipText = "OHLC";
			mnuOhlc.Click += new EventHandler(OnToolBar);
			// 
			// mnuLineOnClose
			// 
			mnuLineOnClose.Image = ((Image)(resources.GetObject("mnuLineOnClose.Image")));
			mnuLineOnClose.Name = "mnuLineOnClose";
			mnuLineOnClose.Size = new Size(183, 22);
			mnuLineOnClose.Text = "&Line on Close";
			mnuLineOnClose.ToolTipText = "Line on close";
			mnuLineOnClose.Click += new EventHandler(OnToolBar);
			// 
			// mnuHiLoBars
			// 
			mnuHiLoBars.Image = ((Image)(resources.GetObject("mnuHiLoBars.Image")));
			mnuHiLoBars.Name = "mnuHiLoBars";
			mnuHiLoBars.Size = new Size(183, 22);
			mnuHiLoBars.Text = "&HiLo";
			mnuHiLoBars.ToolTipText = "HiLo bars";
			mnuHiLoBars.Click += new EventHandler(OnToolBar);
			// 
			// toolStripSeparator4
			// 
			toolStripSeparator4.Name = "toolStripSeparator4";
			toolStripSeparator4.Size = new Size(180, 6);
			// 
			// mnuSpacingPlus
			// 
			mnuSpacingPlus.Image = ((Image)(resources.GetObject("mnuSpacingPlus.Image")));
			mnuSpacingPlus.Name = "mnuSpacingPlus";
			mnuSpacingPlus.Size = new Size(183, 22);
			mnuSpacingPlus.Text = "Bar &Spacing +";
			mnuSpacingPlus.ToolTipText = "Increase bar spacing";
			mnuSpacingPlus.Click += new EventHandler(OnToolBar);
			// 
			// mnuSpacingMinus
			// 
			mnuSpacingMinus.Image = ((Image)(resources.GetObject("mnuSpacingMinus.Image")));
			mnuSpacingMinus.Name = "mnuSpacingMinus";
			mnuSpacingMinus.Size = new Size(183, 22);
			mnuSpacingMinus.Text = "Bar S&pacing -";
			mnuSpacingMinus.ToolTipText = "Decrease bar spacing";
			mnuSpacingMinus.Click += new EventHandler(OnToolBar);
			// 
			// mnuWidthPlus
			// 
			mnuWidthPlus.Image = ((Image)(resources.GetObject("mnuWidthPlus.Image")));
			mnuWidthPlus.Name = "mnuWidthPlus";
			mnuWidthPlus.Size = new Size(183, 22);
			mnuWidthPlus.Text = "Bar Width &+";
			mnuWidthPlus.ToolTipText = "Increase bar width";
			mnuWidthPlus.Click += new EventHandler(OnToolBar);
			// 
			// mnuBarWidth
			// 
			mnuBarWidth.Image = ((Image)(resources.GetObject("mnuBarWidth.Image")));
			mnuBarWidth.Name = "mnuBarWidth";
			mnuBarWidth.Size = new Size(183, 22);
			mnuBarWidth.Text = "Bar Width &-";
			mnuBarWidth.ToolTipText = "Decrease bar width";
			mnuBarWidth.Click += new EventHandler(OnToolBar);
			// 
			// btnDraw
			// 
			btnDraw.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnDraw.DropDownItems.AddRange(new ToolStripItem[] { mnuSnapMode, mnuStayInDrawMode, mnuRuler, toolStripSeparator10, mnuLine, mnuRay, mnuExtendedLine, mnuArrowLine, mnuHorizontalLine, mnuVerticalLine, toolStripSeparator8, mnuFibonacciRetracements, mnuFibonacciExtensions, mnuFibonacciTimeExtension, mnuFibonacciCircle, toolStripSeparator6, mnuAndrewsPitchfork, mnuGannFan, regressionChannel, mnuTrendChannel, toolStripSeperator9, mmnuEllipse, mnuRectangle, mnuTriangle, mnuArc, mnuText, mnuChartMarker, toolStripSeparator7, mnuRemoveAllDrawObjects });
			btnDraw.Image = ((Image)(resources.GetObject("btnDraw.Image")));
			btnDraw.ImageTransparentColor = Color.Magenta;
			btnDraw.Name = "btnDraw";
			btnDraw.Size = new Size(29, 22);
			btnDraw.Text = "toolStripDropDownButton1";
			btnDraw.ToolTipText = "Drawing tools";
			// 
			// mnuSnapMode
			// 
			mnuSnapMode.DropDownItems.AddRange(new ToolStripItem[] { mnuSnapModeDisabled, mnuSnapModeBar, mnuSnapModePrice, mnuSnapModeBarAndPrice });
			mnuSnapMode.Image = ((Image)(resources.GetObject("mnuSnapMode.Image")));
			mnuSnapMode.Name = "mnuSnapMode";
			mnuSnapMode.Size = new Size(261, 22);
			mnuSnapMode.Text = "Snap Mode";
			// 
			// mnuSnapModeDisabled
			// 
			mnuSnapModeDisabled.CheckOnClick = true;
			mnuSnapModeDisabled.Name = "mnuSnapModeDisabled";
			mnuSnapModeDisabled.Size = new Size(178, 22);
			mnuSnapModeDisabled.Text = "Disabled";
			mnuSnapModeDisabled.Click += new EventHandler(OnToolBar);
			// 
			// mnuSnapModeBar
			// 
			mnuSnapModeBar.CheckOnClick = true;
			mnuSnapModeBar.Name = "mnuSnapModeBar";
			mnuSnapModeBar.Size = new Size(178, 22);
			mnuSnapModeBar.Text = "Bar";
			mnuSnapModeBar.Click += new EventHandler(OnToolBar);
			// 
			// mnuSnapModePrice
			// 
			mnuSnapModePrice.CheckOnClick = true;
			mnuSnapModePrice.Name = "mnuSnapModePrice";
			mnuSnapModePrice.Size = new Size(178, 22);
			mnuSnapModePrice.Text = "Price";
			mnuSnapModePrice.Click += new EventHandler(OnToolBar);
			// 
			// mnuSnapModeBarAndPrice
			// 
			mnuSnapModeBarAndPrice.CheckOnClick = true;
			mnuSnapModeBarAndPrice.Name = "mnuSnapModeBarAndPrice";
			mnuSnapModeBarAndPrice.Size = new Size(178, 22);
			mnuSnapModeBarAndPrice.Text = "Bar And Price";
			mnuSnapModeBarAndPrice.Click += new EventHandler(OnToolBar);
			// 
			// mnuStayInDrawMode
			// 
			mnuStayInDrawMode.CheckOnClick = true;
			mnuStayInDrawMode.DisplayStyle = ToolStripItemDisplayStyle.Text;
			mnuStayInDrawMode.Name = "mnuStayInDrawMode";
			mnuStayInDrawMode.Size = new Size(261, 22);
			mnuStayInDrawMode.Text = "Stay In Draw Mode";
			mnuStayInDrawMode.Click += new EventHandler(OnToolBar);
			// 
			// mnuRuler
			// 
			mnuRuler.Image = ((Image)(resources.GetObject("mnuRuler.Image")));
			mnuRuler.Name = "mnuRuler";
			mnuRuler.Size = new Size(261, 22);
			mnuRuler.Text = "Ruler";
			mnuRuler.ToolTipText = "Ruler";
			mnuRuler.Click += new EventHandler(OnToolBar);
			// 
			// toolStripSeparator10
			// 
			toolStripSeparator10.Name = "toolStripSeparator10";
			toolStripSeparator10.Size = new Size(258, 6);
			// 
			// mnuLine
			// 
			mnuLine.Image = ((Image)(resources.GetObject("mnuLine.Image")));
			mnuLine.Name = "mnuLine";
			mnuLine.Size = new Size(261, 22);
			mnuLine.Text = "&Line";
			mnuLine.ToolTipText = "Line";
			mnuLine.Click += new EventHandler(OnToolBar);
			// 
			// mnuRay
			// 
			mnuRay.Image = ((Image)(resources.GetObject("mnuRay.Image")));
			mnuRay.Name = "mnuRay";
			mnuRay.Size = new Size(261, 22);
			mnuRay.Text = "R&ay";
			mnuRay.ToolTipText = "Ray";
			mnuRay.Click += new EventHandler(OnToolBar);
			// 
			// mnuExtendedLine
			// 
			mnuExtendedLine.Image = ((Image)(resources.GetObject("mnuExtendedLine.Image")));
			mnuExtendedLine.Name = "mnuExtendedLine";
			mnuExtendedLine.Size = new Size(261, 22);
			mnuExtendedLine.Text = "E&xtended Line";
			mnuExtendedLine.ToolTipText = "Extended line";
			mnuExtendedLine.Click += new EventHandler(OnToolBar);
			// 
			// mnuArrowLine
			// 
			mnuArrowLine.Image = ((Image)(resources.GetObject("mnuArrowLine.Image")));
			mnuArrowLine.Name = "mnuArrowLine";
			mnuArrowLine.Size = new Size(261, 22);
			mnuArrowLine.Text = "Arrow Line";
			mnuArrowLine.Click += new EventHandler(OnToolBar);
			// 
			// mnuHorizontalLine
			// 
			mnuHorizontalLine.Image = ((Image)(resources.GetObject("mnuHorizontalLine.Image")));
			mnuHorizontalLine.Name = "mnuHorizontalLine";
			mnuHorizontalLine.Size = new Size(261, 22);
			mnuHorizontalLine.Text = "&Horizontal Line";
			mnuHorizontalLine.ToolTipText = "Horizontal Line";
			mnuHorizontalLine.Click += new EventHandler(OnToolBar);
			// 
			// mnuVerticalLine
			// 
			mnuVerticalLine.Image = ((Image)(resources.GetObject("mnuVerticalLine.Image")));
			mnuVerticalLine.Name = "mnuVerticalLine";
			mnuVerticalLine.Size = new Size(261, 22);
			mnuVerticalLine.Text = "&Vertical Line";
			mnuVerticalLine.ToolTipText = "Vertical line";
			mnuVerticalLine.Click += new EventHandler(OnToolBar);
			// 
			// toolStripSeparator8
			// 
			toolStripSeparator8.Name = "toolStripSeparator8";
			toolStripSeparator8.Size = new Size(258, 6);
			// 
			// mnuFibonacciRetracements
			// 
			mnuFibonacciRetracements.Image = ((Image)(resources.GetObject("mnuFibonacciRetracements.Image")));
			mnuFibonacciRetracements.Name = "mnuFibonacciRetracements";
			mnuFibonacciRetracements.Size = new Size(261, 22);
			mnuFibonacciRetracements.Text = "&Fibonacci Retracements";
			mnuFibonacciRetracements.ToolTipText = "Fibonacci Retracements";
			mnuFibonacciRetracements.Click += new EventHandler(OnToolBar);
			// 
			// mnuFibonacciExtensions
			// 
			mnuFibonacciExtensions.Image = ((Image)(resources.GetObject("mnuFibonacciExtensions.Image")));
			mnuFibonacciExtensions.Name = "mnuFibonacciExtensions";
			mnuFibonacciExtensions.Size = new Size(261, 22);
			mnuFibonacciExtensions.Text = "Fibonacci E&xtensions";
			mnuFibonacciExtensions.Click += new EventHandler(OnToolBar);
			// 
			// mnuFibonacciTimeExtension
			// 
			mnuFibonacciTimeExtension.Image = ((Image)(resources.GetObject("mnuFibonacciTimeExtension.Image")));
			mnuFibonacciTimeExtension.Name = "mnuFibonacciTimeExtension";
			mnuFibonacciTimeExtension.Size = new Size(261, 22);
			mnuFibonacciTimeExtension.Text = "Fibonacci Time Extensions";
			mnuFibonacciTimeExtension.ToolTipText = "Fibonacci Time Extensions";
			mnuFibonacciTimeExtension.Click += new EventHandler(OnToolBar);
			// 
			// mnuFibonacciCircle
			// 
			mnuFibonacciCircle.Image = ((Image)(resources.GetObject("mnuFibonacciCircle.Image")));
			mnuFibonacciCircle.Name = "mnuFibonacciCircle";
			mnuFibonacciCircle.Size = new Size(261, 22);
			mnuFibonacciCircle.Text = "Fibonacci Circle";
			mnuFibonacciCircle.ToolTipText = "Fibonacci Circle";
			mnuFibonacciCircle.Click += new EventHandler(OnToolBar);
			// 
			// toolStripSeparator6
			// 
			toolStripSeparator6.Name = "toolStripSeparator6";
			toolStripSeparator6.Size = new Size(258, 6);
			// 
			// mnuAndrewsPitchfork
			// 
			mnuAndrewsPitchfork.Image = ((Image)(resources.GetObject("mnuAndrewsPitchfork.Image")));
			mnuAndrewsPitchfork.Name = "mnuAndrewsPitchfork";
			mnuAndrewsPitchfork.Size = new Size(261, 22);
			mnuAndrewsPitchfork.Text = "Andrew's Pitchfork";
			mnuAndrewsPitchfork.ToolTipText = "Andrew's Pitchfork";
			mnuAndrewsPitchfork.Click += new EventHandler(OnToolBar);
			// 
			// mnuGannFan
			// 
			mnuGannFan.Image = ((Image)(resources.GetObject("mnuGannFan.Image")));
			mnuGannFan.Name = "mnuGannFan";
			mnuGannFan.Size = new Size(261, 22);
			mnuGannFan.Text = "Gann Fan";
			mnuGannFan.ToolTipText = "Gann Fan";
			mnuGannFan.Click += new EventHandler(OnToolBar);
			// 
			// regressionChannel
			// 
			regressionChannel.Image = ((Image)(resources.GetObject("regressionChannel.Image")));
			regressionChannel.Name = "regressionChannel";
			regressionChannel.Size = new Size(261, 22);
			regressionChannel.Text = "Regression Channel";
			regressionChannel.Click += new EventHandler(OnToolBar);
			// 
			// toolStripSeperator9
			// 
			toolStripSeperator9.Name = "toolStripSeperator9";
			toolStripSeperator9.Size = new Size(258, 6);
			// 
			// mmnuEllipse
			// 
			mmnuEllipse.Image = ((Image)(resources.GetObject("mmnuEllipse.Image")));
			mmnuEllipse.Name = "mmnuEllipse";
			mmnuEllipse.Size = new Size(261, 22);
			mmnuEllipse.Text = "&Ellipse";
			mmnuEllipse.ToolTipText = "Ellipse";
			mmnuEllipse.Click += new EventHandler(OnToolBar);
			// 
			// mnuRectangle
			// 
			mnuRectangle.Image = ((Image)(resources.GetObject("mnuRectangle.Image")));
			mnuRectangle.Name = "mnuRectangle";
			mnuRectangle.Size = new Size(261, 22);
			mnuRectangle.Text = "Re&ctangle";
			mnuRectangle.ToolTipText = "Rectangle";
			mnuRectangle.Click += new EventHandler(OnToolBar);
			// 
			// mnuTriangle
			// 
			mnuTriangle.Image = ((Image)(resources.GetObject("mnuTriangle.Image")));
			mnuTriangle.Name = "mnuTriangle";
			mnuTriangle.Size = new Size(261, 22);
			mnuTriangle.Text = "Triangle";
			mnuTriangle.ToolTipText = "Triangle";
			mnuTriangle.Click += new EventHandler(OnToolBar);
			// 
			// mnuArc
			// 
			mnuArc.Image = ((Image)(resources.GetObject("mnuArc.Image")));
			mnuArc.Name = "mnuArc";
			mnuArc.Size = new Size(261, 22);
			mnuArc.Text = "Arc";
			mnuArc.ToolTipText = "Arc";
			mnuArc.Click += new EventHandler(OnToolBar);
			// 
			// mnuText
			// 
			mnuText.Image = ((Image)(resources.GetObject("mnuText.Image")));
			mnuText.Name = "mnuText";
			mnuText.Size = new Size(261, 22);
			mnuText.Text = "&Text";
			mnuText.ToolTipText = "Text";
			mnuText.Click += new EventHandler(OnToolBar);
			// 
			// mnuChartMarker
			// 
			mnuChartMarker.DropDownItems.AddRange(new ToolStripItem[] { mnuArrowUp, mnuArrowDown, mnuDiamond, mnuDot, mnuSquare, mnuTriangleUp, mnuTriangleDown });
			mnuChartMarker.Image = ((Image)(resources.GetObject("mnuChartMarker.Image")));
			mnuChartMarker.Name = "mnuChartMarker";
			mnuChartMarker.Size = new Size(261, 22);
			mnuChartMarker.Text = "Chart &Marker";
			mnuChartMarker.ToolTipText = "Chart marker";
			// 
			// mnuArrowUp
			// 
			mnuArrowUp.Image = ((Image)(resources.GetObject("mnuArrowUp.Image")));
			mnuArrowUp.Name = "mnuArrowUp";
			mnuArrowUp.Size = new Size(183, 22);
			mnuArrowUp.Text = "Arrow &Up";
			mnuArrowUp.ToolTipText = "Arrow up";
			mnuArrowUp.Click += new EventHandler(OnToolBar);
			// 
			// mnuArrowDown
			// 
			mnuArrowDown.Image = ((Image)(resources.GetObject("mnuArrowDown.Image")));
			mnuArrowDown.Name = "mnuArrowDown";
			mnuArrowDown.Size = new Size(183, 22);
			mnuArrowDown.Text = "Arrow &Down";
			mnuArrowDown.ToolTipText = "Arrow down";
			mnuArrowDown.Click += new EventHandler(OnToolBar);
			// 
			// mnuDiamond
			// 
			mnuDiamond.Image = ((Image)(resources.GetObject("mnuDiamond.Image")));
			mnuDiamond.Name = "mnuDiamond";
			mnuDiamond.Size = new Size(183, 22);
			mnuDiamond.Text = "D&iamond";
			mnuDiamond.ToolTipText = "Diamond";
			mnuDiamond.Click += new EventHandler(OnToolBar);
			// 
			// mnuDot
			// 
			mnuDot.Image = ((Image)(resources.GetObject("mnuDot.Image")));
			mnuDot.Name = "mnuDot";
			mnuDot.Size = new Size(183, 22);
			mnuDot.Text = "D&ot";
			mnuDot.ToolTipText = "Dot";
			mnuDot.Click += new EventHandler(OnToolBar);
			// 
			// mnuSquare
			// 
			mnuSquare.Image = ((Image)(resources.GetObject("mnuSquare.Image")));
			mnuSquare.Name = "mnuSquare";
			mnuSquare.Size = new Size(183, 22);
			mnuSquare.Text = "&Square";
			mnuSquare.ToolTipText = "Square";
			mnuSquare.Click += new EventHandler(OnToolBar);
			// 
			// mnuTriangleUp
			// 
			mnuTriangleUp.Image = ((Image)(resources.GetObject("mnuTriangleUp.Image")));
			mnuTriangleUp.Name = "mnuTriangleUp";
			mnuTriangleUp.Size = new Size(183, 22);
			mnuTriangleUp.Text = "&Triangle Up";
			mnuTriangleUp.ToolTipText = "Triangle up";
			mnuTriangleUp.Click += new EventHandler(OnToolBar);
			// 
			// mnuTriangleDown
			// 
			mnuTriangleDown.Image = ((Image)(resources.GetObject("mnuTriangleDown.Image")));
			mnuTriangleDown.Name = "mnuTriangleDown";
			mnuTriangleDown.Size = new Size(183, 22);
			mnuTriangleDown.Text = "Triangle Do&wn";
			mnuTriangleDown.ToolTipText = "Triangle down";
			mnuTriangleDown.Click += new EventHandler(OnToolBar);
			// 
			// toolStripSeparator7
			// 
			toolStripSeparator7.Name = "toolStripSeparator7";
			toolStripSeparator7.Size = new Size(258, 6);
			// 
			// mnuRemoveAllDrawObjects
			// 
			mnuRemoveAllDrawObjects.Image = ((Image)(resources.GetObject("mnuRemoveAllDrawObjects.Image")));
			mnuRemoveAllDrawObjects.Name = "mnuRemoveAllDrawObjects";
			mnuRemoveAllDrawObjects.Size = new Size(261, 22);
			mnuRemoveAllDrawObjects.Text = "&Remove Drawing Objects...";
			mnuRemoveAllDrawObjects.Click += new EventHandler(OnToolBar);
			// 
			// btnZoomIn
			// 
			btnZoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnZoomIn.Image = ((Image)(resources.GetObject("btnZoomIn.Image")));
			btnZoomIn.ImageTransparentColor = Color.Magenta;
			btnZoomIn.Name = "btnZoomIn";
			btnZoomIn.Size = new Size(23, 22);
			btnZoomIn.Text = "Zoom In";
			btnZoomIn.ToolTipText = "Zoom In";
			btnZoomIn.Click += new EventHandler(OnMenuItem);
			// 
			// btnZoomOut
			// 
			btnZoomOut.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnZoomOut.Image = ((Image)(resources.GetObject("btnZoomOut.Image")));
			btnZoomOut.ImageTransparentColor = Color.Magenta;
			btnZoomOut.Name = "btnZoomOut";
			btnZoomOut.Size = new Size(23, 22);
			btnZoomOut.Text = "Zoom Out";
			btnZoomOut.Click += new EventHandler(OnMenuItem);
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new Size(6, 25);
			// 
			// btnCursor
			// 
			btnCursor.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnCursor.DropDownItems.AddRange(new ToolStripItem[] { mnuPointer, mnuCrossHair, mnuGlobalCrossHair });
			btnCursor.Image = ((Image)(resources.GetObject("btnCursor.Image")));
			btnCursor.ImageTransparentColor = Color.Magenta;
			btnCursor.Name = "btnCursor";
			btnCursor.Size = new Size(29, 22);
			btnCursor.Text = "toolStripDropDownButton1";
			btnCursor.ToolTipText = "Cursor";
			// 
			// mnuPointer
			// 
			mnuPointer.Image = ((Image)(resources.GetObject("mnuPointer.Image")));
			mnuPointer.Name = "mnuPointer";
			mnuPointer.Size = new Size(200, 22);
			mnuPointer.Text = "&Pointer";
			mnuPointer.ToolTipText = "Pointer";
			mnuPointer.Click += new EventHandler(OnToolBar);
			// 
			// mnuCrossHair
			// 
			mnuCrossHair.Image = ((Image)(resources.GetObject("mnuCrossHair.Image")));
			mnuCrossHair.Name = "mnuCrossHair";
			mnuCrossHair.Size = new Size(200, 22);
			mnuCrossHair.Text = "&Cross Hair";
			mnuCrossHair.ToolTipText = "Cross hair";
			mnuCrossHair.Click += new EventHandler(OnToolBar);
			// 
			// mnuGlobalCrossHair
			// 
			mnuGlobalCrossHair.Image = ((Image)(resources.GetObject("mnuGlobalCrossHair.Image")));
			mnuGlobalCrossHair.Name = "mnuGlobalCrossHair";
			mnuGlobalCrossHair.Size = new Size(200, 22);
			mnuGlobalCrossHair.Text = "&Global Cross Hair";
			mnuGlobalCrossHair.ToolTipText = "Global cross hair";
			mnuGlobalCrossHair.Click += new EventHandler(OnToolBar);
			// 
			// btnDataBox
			// 
			btnDataBox.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnDataBox.Image = ((Image)(resources.GetObject("btnDataBox.Image")));
			btnDataBox.ImageTransparentColor = Color.Magenta;
			btnDataBox.Name = "btnDataBox";
			btnDataBox.Size = new Size(23, 22);
			btnDataBox.Text = "Show Data Box";
			btnDataBox.ToolTipText = "Show Data Box";
			btnDataBox.Click += new EventHandler(OnToolBar);
			// 
			// toolStripSeparator3
			// 
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new Size(6, 25);
			// 
			// btnChartTrader
			// 
			btnChartTrader.CheckOnClick = true;
			btnChartTrader.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnChartTrader.Image = ((Image)(resources.GetObject("btnChartTrader.Image")));
			btnChartTrader.ImageTransparentColor = Color.Magenta;
			btnChartTrader.Name = "btnChartTrader";
			btnChartTrader.Size = new Size(23, 22);
			btnChartTrader.Text = "Chart trader";
			btnChartTrader.Click += new EventHandler(OnToolBar);
			// 
			// btnDataSeries
			// 
			btnDataSeries.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnDataSeries.Image = ((Image)(resources.GetObject("btnDataSeries.Image")));
			btnDataSeries.ImageTransparentColor = Color.Magenta;
			btnDataSeries.Name = "btnDataSeries";
			btnDataSeries.Size = new Size(23, 22);
			btnDataSeries.Text = "&Data Series";
			btnDataSeries.Click += new EventHandler(OnDataSeries);
			// 
			// btnIndicators
			// 
			btnIndicators.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnIndicators.Image = ((Image)(resources.GetObject("btnIndicators.Image")));
			btnIndicators.ImageTransparentColor = Color.Magenta;
			btnIndicators.Name = "btnIndicators";
			btnIndicators.Size = new Size(23, 22);
			btnIndicators.Text = "Indicators...";
			btnIndicators.ToolTipText = "Indicators";
			btnIndicators.Click += new EventHandler(OnToolBar);
			// 
			// btnStrategies
			// 
			btnStrategies.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnStrategies.Image = ((Image)(resources.GetObject("btnStrategies.Image")));
			btnStrategies.ImageTransparentColor = Color.Magenta;
			btnStrategies.Name = "btnStrategies";
			btnStrategies.Size = new Size(23, 22);
			btnStrategies.Text = "Strategies...";
			btnStrategies.ToolTipText = "Strategies";
			btnStrategies.Click += new EventHandler(OnToolBar);
			// 
			// btnProperties
			// 
			btnProperties.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnProperties.Image = ((Image)(resources.GetObject("btnProperties.Image")));
			btnProperties.ImageTransparentColor = Color.Magenta;
			btnProperties.Name = "btnProperties";
			btnProperties.Size = new Size(23, 22);
			btnProperties.Text = "Properties...";
			btnProperties.ToolTipText = "Properties";
			btnProperties.Click += new EventHandler(OnToolBar);
			// 
			// pnlChart
			// 
			pnlChart.Dock = DockStyle.Fill;
			pnlChart.Location = new Point(0, 25);
			pnlChart.Name = "pnlChart";
			pnlChart.Size = new Size(512, 479);
			pnlChart.TabIndex = 6;
			pnlChart.DoubleClick += OnDoubleClick;
			pnlChart.MouseLeave += OnMouseLeave;
			pnlChart.Paint += OnPaint;
			pnlChart.PreviewKeyDown += OnKeyPreview;
			pnlChart.MouseMove += OnMouseMove;
			pnlChart.KeyUp += OnKeyUp;
			pnlChart.MouseDown += OnMouseDown;
			pnlChart.MouseUp += OnMouseUp;
			pnlChart.SizeChanged += OnSizeChanged;
			pnlChart.MouseEnter += OnMouseEnter;
			// 
			// mnuTrendChannel
			// 
			mnuTrendChannel.Image = ((Image)(resources.GetObject("mnuTrendChannel.Image")));
			mnuTrendChannel.Name = "mnuTrendChannel";
			mnuTrendChannel.Size = new Size(255, 24);
			mnuTrendChannel.Text = "Trend Channel";
			mnuTrendChannel.Click += new EventHandler(OnToolBar);
			// 
			// ChartControl
			// 
			BackColor = Color.White;
			Controls.Add(pnlChart);
			Controls.Add(scrChart);
			Controls.Add(pnlChartTrader);
			Controls.Add(tsrTool);
			Name = "ChartControl";
			Size = new Size(680, 528);
			Load += OnLoad;
			pnlChartTrader.ResumeLayout(false);
			tsrTool.ResumeLayout(false);
			tsrTool.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
		
		#endregion
	}
}
