/*
 * Declares the shared state of the partial ChartControl: the toolbar buttons and menu items,
 * cached bitmaps, and many flags and numbers for loading, painting, zooming, dragging and panning.
 * Nothing here runs on its own. Every instance field starts at the language default (null, false
 * or zero) until it is assigned, so code reading these fields must handle that first state. The
 * nested ZOrdersDefaults enum and OrderEntryModeType constants fix numeric codes. The gdi32 and
 * user32 imports give the class pixel copying, GUI handle counting and key translation.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart
{
	// The declarations the split parts of ChartControl use: the controls InitializeComponent and
	// the context menu create, the state of painting, zooming, dragging and panning, and the
	// Win32 calls the painting code makes.
	public partial class ChartControl
	{
		#region Controls
		/// <summary>
		/// The fields are internal, not private, so any type in the assembly can read and replace
		/// them, not just this class. A menu item or button stays null until it is created and
		/// assigned.
		/// </summary>
		internal ToolStripMenuItem alwaysOnTop;
		internal ToolStripMenuItem andrewsPitchforkContextItem;
		internal ToolStripMenuItem arcContextItem;
		/// <summary>
		/// This field is a parameterless void delegate, not a control, even though it sits among
		/// the controls. Invoking it while it is null throws NullReferenceException.
		/// </summary>
		internal MethodInvoker arrangeInvoker;
		internal ToolStripMenuItem arrowDownContextItem;
		internal ToolStripMenuItem arrowLineContextItem;
		internal ToolStripMenuItem arrowUpContextItem;
		internal ToolStripDropDownButton btnChartStyle;
		internal ToolStripButton btnChartTrader;
		internal ToolStripDropDownButton btnCursor;
		internal ToolStripButton btnDataBox;
		internal ToolStripButton btnDataSeries;
		internal ToolStripDropDownButton btnDraw;
		internal ToolStripButton btnIndicators;
		internal ToolStripDropDownButton btnInstrument;
		internal ToolStripDropDownButton btnPeriod;
		internal ToolStripButton btnProperties;
		internal ToolStripButton btnStrategies;
		internal ToolStripButton btnZoomIn;
		internal ToolStripButton btnZoomOut;
		internal ToolStripMenuItem chartLineMenuItem;
		internal ToolStripMenuItem chartMarker;
		internal ToolStripMenuItem chartTemplateMenuItem;
		/// <summary>
		/// Bitmap is IDisposable and holds GDI+ resources, so code that replaces one of these image
		/// fields owns the old image.
		/// </summary>
		internal Bitmap chartTraderActionLabel;
		internal ToolStripMenuItem copyObjectMenuItem;
		internal Bitmap crossImageX;
		internal Bitmap crossImageXLabel;
		internal ToolStripMenuItem cursorMenuItem;
		internal ToolStripMenuItem dailyToolStripMenuItem;
		internal ToolStripMenuItem dataSeriesContextItem;
		internal ToolStripMenuItem dataWindowMenuItem;
		internal ToolStripMenuItem diamondContextItem;
		internal ToolStripMenuItem dotContextItem;
		internal ToolStripMenuItem ellipseContextItem;
		internal ToolStripMenuItem emailImageContextItem;
		internal ToolStripMenuItem extendedLineContextItem;
		internal ToolStripMenuItem fibonacciCircleContextItem;
		internal ToolStripMenuItem fibonacciExtensionsContextItem;
		internal ToolStripMenuItem fibonacciRetracementsContextItem;
		internal ToolStripMenuItem fibonacciTimeExtensionContextItem;
		internal ToolStripMenuItem gannFanContextItem;
		internal ToolStripMenuItem horizontalLineContextItem;
		internal ToolStripMenuItem imageContextItem;
		internal ToolStripMenuItem indicatorsMenuItem;
		internal ToolStripMenuItem instrumentsMenuItem;
		internal ToolStripMenuItem intervalsMenuItem;
		internal ToolStripMenuItem limitOrderMenuItem;
		internal ToolStripMenuItem lockedMenuItem;
		internal ToolStripSeparator lockedSeperatorMenu;
		internal ToolStripMenuItem minToolStripMenuItem1;
		internal ToolStripMenuItem minToolStripMenuItem2;
		internal ToolStripMenuItem minToolStripMenuItem3;
		internal ToolStripMenuItem minToolStripMenuItem4;
		internal ToolStripMenuItem minToolStripMenuItem5;
		internal ToolStripMenuItem minToolStripMenuItem6;
		internal ToolStripMenuItem minToolStripMenuItem7;
		internal ToolStripMenuItem minToolStripMenuItem;
		internal ToolStripMenuItem mmnuEllipse;
		internal ToolStripMenuItem mnuAndrewsPitchfork;
		internal ToolStripMenuItem mnuArc;
		internal ToolStripMenuItem mnuArrowDown;
		internal ToolStripMenuItem mnuArrowLine;
		internal ToolStripMenuItem mnuArrowUp;
		internal ToolStripMenuItem mnuBarWidth;
		internal ToolStripMenuItem mnuBox;
		internal ToolStripMenuItem mnuCandleStick;
		internal ToolStripMenuItem mnuChartMarker;
		internal ToolStripMenuItem mnuCrossHair;
		internal ToolStripMenuItem mnuDiamond;
		internal ToolStripMenuItem mnuDot;
		internal ToolStripMenuItem mnuExtendedLine;
		internal ToolStripMenuItem mnuFibonacciCircle;
		internal ToolStripMenuItem mnuFibonacciExtensions;
		internal ToolStripMenuItem mnuFibonacciRetracements;
		internal ToolStripMenuItem mnuFibonacciTimeExtension;
		internal ToolStripMenuItem mnuGannFan;
		internal ToolStripMenuItem mnuGlobalCrossHair;
		internal ToolStripMenuItem mnuHiLoBars;
		internal ToolStripMenuItem mnuHorizontalLine;
		internal ToolStripMenuItem mnuLine;
		internal ToolStripMenuItem mnuLineOnClose;
		internal ToolStripMenuItem mnuOhlc;
		internal ToolStripMenuItem mnuPointer;
		internal ToolStripMenuItem mnuRay;
		internal ToolStripMenuItem mnuRectangle;
		internal ToolStripMenuItem mnuRemoveAllDrawObjects;
		internal ToolStripMenuItem mnuRuler;
		internal ToolStripMenuItem mnuSnapMode;
		internal ToolStripMenuItem mnuSnapModeBar;
		internal ToolStripMenuItem mnuSnapModeBarAndPrice;
		internal ToolStripMenuItem mnuSnapModeDisabled;
		internal ToolStripMenuItem mnuSnapModePrice;
		internal ToolStripMenuItem mnuSpacingMinus;
		internal ToolStripMenuItem mnuSpacingPlus;
		internal ToolStripMenuItem mnuSquare;
		internal ToolStripMenuItem mnuStayInDrawMode;
		internal ToolStripMenuItem mnuText;
		internal ToolStripMenuItem mnuTrendChannel;
		internal ToolStripMenuItem mnuTriangle;
		internal ToolStripMenuItem mnuTriangleDown;
		internal ToolStripMenuItem mnuTriangleUp;
		internal ToolStripMenuItem mnuVerticalLine;
		internal ToolStripMenuItem mnuWidthPlus;
		internal ToolStripMenuItem monthlyToolStripMenuItem;
		internal ToolStripMenuItem objectPropertiesMenuItem;
		internal ToolStripSeparator orderSperatorMenuItem;
		internal ToolStripMenuItem panelArrangeAll;
		internal ToolStripMenuItem panelDownMenuItem;
		internal ToolStripMenuItem panelMaxMenuItem;
		internal ToolStripMenuItem panelPropertiesMenuItem;
		internal ToolStripMenuItem panelRemoveMenuItem;
		internal ToolStripMenuItem panelRestoreMenuItem;
		internal ToolStripMenuItem panelUpMenuItem;
		internal ToolStripMenuItem pasteObjectMenuItem;
		internal Panel pnlChartTrader;
		internal ToolStripMenuItem printContextItem;
		internal ToolStripMenuItem propertiesContextItem;
		internal ToolStripMenuItem rayContextItem;
		internal ToolStripMenuItem rectangleContextItem;
		internal ToolStripMenuItem regressionChannel;
		internal ToolStripMenuItem regressionChannelContextItem;
		internal ToolStripMenuItem reloadHistoricalData;
		internal ToolStripMenuItem reloadNinjaScript;
		internal ToolStripMenuItem removeDrawingObjectsContextItem;
		internal ToolStripMenuItem removeObjectMenuItem;
		internal ToolStripSeparator removeSeperatorMenu1;
		internal ToolStripMenuItem rulerContextItem;
		internal ToolStripMenuItem saveAsChartTemplateContextItem;
		internal ToolStripMenuItem saveAsImageContextItem;
		/// <summary>
		/// A WinForms HScrollBar keeps Value between Minimum and Maximum. User scrolling stops at
		/// Maximum - LargeChange + 1, so any mapping of scroll position to bars must take
		/// LargeChange into account.
		/// </summary>
		internal HScrollBar scrChart;
		internal ToolStripMenuItem snapModeBarMenuItem;
		internal ToolStripMenuItem snapModeBarPriceMenuItem;
		internal ToolStripMenuItem snapModeDisabledMenuItem;
		internal ToolStripMenuItem snapModeMenuItem;
		internal ToolStripMenuItem snapModePriceMenuItem;
		internal ChartPanel splitterPanel;
		internal ToolStripMenuItem squareContextItem;
		internal ToolStripMenuItem stayInDrawMode;
		internal ToolStripMenuItem stopLimitMenuItem;
		internal ToolStripMenuItem stopMarketMenuItem;
		internal ToolStripMenuItem strategiesMenuItem;
		internal ToolStripMenuItem strategyPerformanceMenuItem;
		internal ToolStripMenuItem textContextItem;
		internal ToolStripMenuItem toolsMenu;
		internal ToolStripSeparator toolStripSeparator10;
		internal ToolStripSeparator toolStripSeparator1;
		internal ToolStripSeparator toolStripSeparator2;
		internal ToolStripSeparator toolStripSeparator3;
		internal ToolStripSeparator toolStripSeparator4;
		internal ToolStripSeparator toolStripSeparator5;
		internal ToolStripSeparator toolStripSeparator6;
		internal ToolStripSeparator toolStripSeparator7;
		internal ToolStripSeparator toolStripSeparator8;
		internal ToolStripSeparator toolStripSeparator9;
		internal ToolStripSeparator toolStripSeperator9;
		internal ToolStripMenuItem trendChannelContextItem;
		internal ToolStripMenuItem triangleContextItem;
		internal ToolStripMenuItem triangleDownContextItem;
		internal ToolStripMenuItem triangleUpContextItem;
		internal ToolStrip tsrTool;
		internal ToolStripMenuItem verticalLineContextItem;
		internal ToolStripMenuItem weeklyToolStripMenuItem;
		internal ToolStripMenuItem yearlyToolStripMenuItem;
		internal Bitmap zoomImageLeft;
		internal Bitmap zoomImageLower;
		internal Bitmap zoomImageRight;
		internal Bitmap zoomImageUpper;
		internal ToolStripMenuItem zoomInMenuItem;
		internal ToolStripMenuItem zoomOutMenuItem;
		#endregion

		#region State
		/// <summary>
		/// This is a multicast delegate. Null means nothing is subscribed, so it must be checked
		/// before it is invoked.
		/// </summary>
		internal PaintEventHandler afterPaint;
		internal bool applyOnRestoreWhenComplete;
		/// <summary>
		/// ArrayList stores its elements as object. Every read needs a cast, and an element of the
		/// wrong type fails only at that cast, with InvalidCastException.
		/// </summary>
		internal ArrayList barsArrayInstruments;
		internal int barsArrayLength;
		internal int barSeriesOnChartBeforeLoad;
		internal Bars barsMinPeriod;
		internal int barsPainted;
		internal bool barsReloadInProgress;
		/// <summary>
		/// The bools in this block all start false. So a newly created control starts with no
		/// panning, dragging, zooming or reload in progress.
		/// </summary>
		internal bool canvasPanning;
		internal ChartBars chartBarsDlg;
		internal ChartStyle chartStyle;
		internal CommonSession commonSession;
		internal int contextMenuOnPanelIdx;
		internal Cursor currentCursor;
		internal ChartExecution currentExecution;
		internal Cursor cursorBeforeEdit;
		internal Cursor cursorBeforeZoom;
		internal bool dataBoxNeedsUpdate;
		internal bool delayedChartOpenedInMR;
		internal bool disableArrangeOnSet;
		internal bool displayIntradayTimeWithSec;
		internal bool displayLoadingMessage;
		internal int estimatedFutureBarTimeDiff;
		internal int fBoxSize;
		internal bool highlightNewPanelBottom;
		internal bool highlightNewPanelSplitter;
		internal int highlightNewPanelSplitterIdx;
		internal bool highlightNewPanelTop;
		internal bool inOnAccountChanged;
		internal bool inReloadNinjaScript;
		internal bool inSplitterMove;
		internal InstrumentNotifyEventHandler instrumentSelected;
		internal Instrument instrumentUISwitchedTo;
		internal bool inUpdateIndicators;
		internal bool isGlobalCrossHairSendingChart;
		internal bool isInOnPaint;
		internal bool isInYAxisArea;
		internal bool isLeftButtonDown;
		internal bool isRealtime;
		/// <summary>
		/// These label widths are float, unlike the int pixel fields around them. Arithmetic that
		/// mixes the two needs an explicit cast to get int pixels.
		/// </summary>
		internal float labelWidth0;
		internal float labelWidth1;
		internal float labelWidth2;
		internal float labelWidth3;
		internal float labelWidth4;
		internal float labelWidthDay;
		internal float labelWidthTime;
		internal int lastBarTimeIndex;
		internal int maximizedBoxX;
		internal int maximizedBoxY;
		internal bool needsRepaint;
		internal double netTimeRatio;
		internal bool noBarSeriesOnChart;
		internal bool objectDragging;
		internal bool objectMoving;
		internal bool oldDisplayLoadingMessage;
		internal bool oldIndicatorsEnabled;
		internal bool oldStrategiesEnabled;
		internal bool omitScaleReset;
		internal OrderAction orderAction;
		internal double orgStartY;
		internal bool panelHasLeftYAxis;
		internal bool panelHasOverlayScale;
		internal bool panelHasRightYAxis;
		internal int pendingBarsToLoad;
		internal bool popupActivated;
		/// <summary>
		/// The array is null until it is allocated. Indexing it before then throws.
		/// </summary>
		internal ColorSeries[] saColorSeries;
		internal int saveBarsCount;
		internal double saveBarSpace;
		internal double saveBarSpaceInternXAxis;
		internal int saveCanvasPixel;
		internal bool saveEquidistantBars;
		internal bool saveFormTopMost;
		internal int saveLastBarPainted;
		internal int saveLastBarPaintedXAxis;
		internal int saveYAxisOffsetLeft;
		internal int saveYAxisOffsetRight;
		/// <summary>
		/// The object and the series selection are held in separate fields of the same type, so
		/// both can be set at the same time.
		/// </summary>
		internal ChartObject selectedObject;
		internal ChartObject selectedSeries;
		internal bool showBarsRequired;
		internal bool showForbiddenCursor;
		internal bool splitterDraging;
		internal int textHeight;
		internal int xLabels;
		internal int xLabelWidth;
		internal bool xZoomDraging;
		internal int yAxisOffsetLeft;
		internal int yAxisOffsetRight;
		internal bool yAxisPanningLeft;
		internal bool yAxisPanningRight;
		internal bool yZoomDragingLeft;
		internal bool yZoomDragingRight;
		internal double yZoomStart;
		internal bool zoomModeCanvas;
		internal int zOrderInfoWidth;
		/// <summary>
		/// The field is static, so every ChartControl in the process shares this one handler.
		/// Subscribing or unsubscribing through any chart affects all of them. The delegate also
		/// keeps each subscriber's target reachable for as long as it stays subscribed.
		/// </summary>
		internal static GlobalChartObjectChangedEventHandler globalChartObjectChangedEventHandler;
		#endregion

		#region Z orders
		/// <summary>
		/// The z-order bands GetNewZOrder hands out: bar series, indicators and strategies,
		/// global drawing objects, instrument drawing objects.
		/// </summary>
		internal enum ZOrdersDefaults
		{
			/// <summary>
			/// The explicit values fix each band's number, so reordering the members in source does
			/// not change the values that are stored or compared.
			/// </summary>
			BarSeries		= 0,
			Indicator		= 1,
			GlobalDrawObjects	= 2,
			DrawObjects		= 3,
		}
		#endregion

		#region Order entry modes
		/// <summary>
		/// The values of OrderEntryMode: 0 decides buy or sell by the price against the market,
		/// 1 always buys, 2 always sells.
		/// </summary>
		internal static class OrderEntryModeType
		{
			/// <summary>
			/// These are const, so their values are copied into the code that uses them at compile
			/// time. Changing a value needs every user rebuilt.
			/// </summary>
			internal const int Dynamic	= 0;
			internal const int Buy		= 1;
			internal const int Sell		= 2;
		}
		#endregion

		#region Win32
		/// <summary>
		/// This is the raster-operation code that tells BitBlt to copy source pixels to the
		/// destination unchanged.
		/// </summary>
		internal const int SRCCOPY = 0x00CC0020;

		/// <summary>
		/// BitBlt copies a block of pixels from one device context to another, using the operation
		/// given in dwRop. It returns false if the copy fails.
		/// </summary>
		[DllImport("gdi32.dll")]
		internal static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

		/// <summary>
		/// GetGuiResources returns how many GDI objects (uiFlags 0) or USER objects (uiFlags 1) the
		/// given process holds. It returns 0 on failure.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern int GetGuiResources(IntPtr hProcess, int uiFlags);

		/// <summary>
		/// ToAscii turns a virtual-key code plus a 256-byte keyboard-state array into characters.
		/// It returns how many characters it wrote: 0 if the key maps to none, or a negative value
		/// for a dead key.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern int ToAscii(uint uVirtKey, uint uScanCode, byte[] lpKeyState, [Out] System.Text.StringBuilder lpChar, uint uFlags);
		#endregion
	}
}
