/*
 * Re-applies the chart's configurable hot keys to its menus. One handler first sets ShortcutKeys
 * to Keys.None on every main-menu item, context-menu item and cursor submenu entry it manages. It
 * then gives each of those items the value stored for its action in HotKeyManager.ChartHotKeys,
 * cast to Keys. Most drawing tools, snap modes and cursor modes have two items, one in each menu,
 * and both get the same key. The bar width, bar spacing, data, indicator, print, save, reload and
 * zoom items have one item each. The table is read at call time, so it must already hold the new
 * values when the handler runs.
 */
namespace VeltaLia.Gui.Chart
{
	#region Using declarations
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Security.Permissions;
	using System.Windows.Forms;
	using System.Xml.Serialization;
	using VeltaLia.Data;
	using Infragistics.Win.UltraWinTree;
	using Infragistics.Win;
	#endregion

	/// <summary>
	/// A charting control.  Use a Chart object to house this control.
	/// </summary>
	public partial class ChartControl:UserControl, ICloneable, IChartData, IHotKeyProcessor 
	{
        #region HotKeys
        /// <summary>
        /// Uses the standard event handler signature, but neither sender nor e is read, so it
        /// behaves the same however it is raised. It works in two passes over one set of items: a
        /// clearing pass, then an assigning pass. When it returns, each listed item holds exactly
        /// the key now stored for its action, whatever it held before.
        /// </summary>
        private void OnHotKeysUpdated(object sender, EventArgs e)
        {
			// Clearing pass. Every item that the assigning pass sets is first reset to Keys.None,
			// so during the second pass no item still carries an old shortcut. For example, if the
			// Ellipse and Arc keys were swapped, Ellipse's new key is assigned while mnuArc and
			// arcContextItem hold none rather than the old combination. Keep this list in step
			// with the one below: an item added only below skips the reset.
			mmnuEllipse															.ShortcutKeys = Keys.None;				ellipseContextItem									.ShortcutKeys = Keys.None;
            mnuAndrewsPitchfork													.ShortcutKeys = Keys.None;				andrewsPitchforkContextItem							.ShortcutKeys = Keys.None;
            // Each drawing-tool line clears the main-menu item on the left and its context-menu
            // twin on the right. Both must be listed, or the twin keeps its old key until the
            // assigning pass reaches it.
            mnuArc																.ShortcutKeys = Keys.None;				arcContextItem										.ShortcutKeys = Keys.None;
            mnuArrowDown														.ShortcutKeys = Keys.None;				arrowDownContextItem								.ShortcutKeys = Keys.None;
            mnuArrowLine														.ShortcutKeys = Keys.None;				arrowLineContextItem								.ShortcutKeys = Keys.None;
            mnuArrowUp                                                          .ShortcutKeys = Keys.None;              arrowUpContextItem                                  .ShortcutKeys = Keys.None;
            mnuDiamond                                                          .ShortcutKeys = Keys.None;              diamondContextItem                                  .ShortcutKeys = Keys.None;
            mnuDot                                                              .ShortcutKeys = Keys.None;              dotContextItem                                      .ShortcutKeys = Keys.None;
            mnuExtendedLine                                                     .ShortcutKeys = Keys.None;              extendedLineContextItem                             .ShortcutKeys = Keys.None;
            mnuFibonacciCircle                                                  .ShortcutKeys = Keys.None;              fibonacciCircleContextItem                          .ShortcutKeys = Keys.None;
            mnuFibonacciExtensions                                              .ShortcutKeys = Keys.None;              fibonacciExtensionsContextItem                      .ShortcutKeys = Keys.None;
            mnuFibonacciRetracements                                            .ShortcutKeys = Keys.None;              fibonacciRetracementsContextItem                    .ShortcutKeys = Keys.None;
            mnuFibonacciTimeExtension                                           .ShortcutKeys = Keys.None;              fibonacciTimeExtensionContextItem                   .ShortcutKeys = Keys.None;
            mnuGannFan                                                          .ShortcutKeys = Keys.None;              gannFanContextItem                                  .ShortcutKeys = Keys.None;
            mnuHorizontalLine                                                   .ShortcutKeys = Keys.None;              horizontalLineContextItem                           .ShortcutKeys = Keys.None;
            // mnuLine is paired with chartLineMenuItem rather than a ...ContextItem field. The
            // Line assignment below sets both items, so they always show the same key.
            mnuLine                                                             .ShortcutKeys = Keys.None;              chartLineMenuItem                                   .ShortcutKeys = Keys.None;
            mnuRay                                                              .ShortcutKeys = Keys.None;              rayContextItem                                      .ShortcutKeys = Keys.None;
            mnuRectangle                                                        .ShortcutKeys = Keys.None;              rectangleContextItem                                .ShortcutKeys = Keys.None;
            mnuRemoveAllDrawObjects                                             .ShortcutKeys = Keys.None;              removeDrawingObjectsContextItem                     .ShortcutKeys = Keys.None;
            mnuRuler                                                            .ShortcutKeys = Keys.None;              rulerContextItem                                    .ShortcutKeys = Keys.None;
            // The four snap-mode settings each have a main-menu item and a twin whose field name
            // ends in MenuItem rather than ContextItem.
            mnuSnapModeBar                                                      .ShortcutKeys = Keys.None;              snapModeBarMenuItem                                 .ShortcutKeys = Keys.None;
            mnuSnapModeBarAndPrice                                              .ShortcutKeys = Keys.None;              snapModeBarPriceMenuItem                            .ShortcutKeys = Keys.None;
            mnuSnapModeDisabled                                                 .ShortcutKeys = Keys.None;              snapModeDisabledMenuItem                            .ShortcutKeys = Keys.None;
            mnuSnapModePrice                                                    .ShortcutKeys = Keys.None;              snapModePriceMenuItem                               .ShortcutKeys = Keys.None;
            mnuSquare                                                           .ShortcutKeys = Keys.None;              squareContextItem                                   .ShortcutKeys = Keys.None;
            // The twin of mnuStayInDrawMode is the field stayInDrawMode, with no suffix. It is
            // cleared and reassigned together with mnuStayInDrawMode.
            mnuStayInDrawMode                                                   .ShortcutKeys = Keys.None;              stayInDrawMode                                      .ShortcutKeys = Keys.None;
            mnuText                                                             .ShortcutKeys = Keys.None;              textContextItem                                     .ShortcutKeys = Keys.None;
            mnuTriangle                                                         .ShortcutKeys = Keys.None;              triangleContextItem                                 .ShortcutKeys = Keys.None;
            mnuTriangleDown                                                     .ShortcutKeys = Keys.None;              triangleDownContextItem                             .ShortcutKeys = Keys.None;
            mnuTriangleUp                                                       .ShortcutKeys = Keys.None;              triangleUpContextItem                               .ShortcutKeys = Keys.None;
            mnuVerticalLine                                                     .ShortcutKeys = Keys.None;              verticalLineContextItem                             .ShortcutKeys = Keys.None;
            // regressionChannel, without the mnu prefix, is the main-menu item, and it is paired
            // with regressionChannelContextItem.
            regressionChannel                                                   .ShortcutKeys = Keys.None;              regressionChannelContextItem                        .ShortcutKeys = Keys.None;
            mnuTrendChannel                                                     .ShortcutKeys = Keys.None;              trendChannelContextItem                             .ShortcutKeys = Keys.None;
            // These four bar width and spacing items have no context-menu twin, so each action
            // clears only one item here.
            mnuWidthPlus                                                        .ShortcutKeys = Keys.None;
            mnuBarWidth                                                         .ShortcutKeys = Keys.None;
            mnuSpacingMinus                                                     .ShortcutKeys = Keys.None;
            mnuSpacingPlus                                                      .ShortcutKeys = Keys.None;
            // The cursor submenu entries are reached by position. Indexes 0, 1 and 2 of
            // cursorMenuItem.DropDownItems must exist and be ToolStripMenuItem instances, in the
            // order pointer, cross hair, global cross hair. If an entry is another kind of
            // ToolStripItem, the as cast yields null and the property access throws a
            // NullReferenceException. If the submenu is reordered, shortcuts land on the wrong
            // entries.
            mnuPointer                                                          .ShortcutKeys = Keys.None;              (cursorMenuItem.DropDownItems[0] as ToolStripMenuItem)                              .ShortcutKeys = Keys.None;
            mnuCrossHair                                                        .ShortcutKeys = Keys.None;              (cursorMenuItem.DropDownItems[1] as ToolStripMenuItem)                              .ShortcutKeys = Keys.None;
            mnuGlobalCrossHair                                                  .ShortcutKeys = Keys.None;              (cursorMenuItem.DropDownItems[2] as ToolStripMenuItem)                              .ShortcutKeys = Keys.None;
            // These chart-wide command items each exist once, so each gets a single clear here and
            // a single assignment below.
            dataSeriesContextItem                                               .ShortcutKeys = Keys.None;
            dataWindowMenuItem                                                  .ShortcutKeys = Keys.None;
            emailImageContextItem                                               .ShortcutKeys = Keys.None;
            indicatorsMenuItem                                                  .ShortcutKeys = Keys.None;
            printContextItem                                                    .ShortcutKeys = Keys.None;
            propertiesContextItem                                               .ShortcutKeys = Keys.None;
            reloadHistoricalData                                                .ShortcutKeys = Keys.None;
            reloadNinjaScript                                                   .ShortcutKeys = Keys.None;
            saveAsImageContextItem                                              .ShortcutKeys = Keys.None;
            strategiesMenuItem                                                  .ShortcutKeys = Keys.None;
            zoomInMenuItem                                                      .ShortcutKeys = Keys.None;
            zoomOutMenuItem                                                     .ShortcutKeys = Keys.None;

            // Assigning pass. Each ChartHotKeys entry is cast to Keys and stored as the item's
            // shortcut, and the same value goes to the main-menu item and its twin. An entry whose
            // cast gives Keys.None leaves both items with no shortcut.
            mmnuEllipse                                 .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Ellipse;                   ellipseContextItem                 .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Ellipse;
            mnuAndrewsPitchfork                         .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.AndrewsPitchfork;          andrewsPitchforkContextItem        .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.AndrewsPitchfork;
            mnuArc                                      .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Arc;                       arcContextItem                     .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Arc;
            mnuArrowDown                                .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ArrowDown;                 arrowDownContextItem               .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ArrowDown;
            mnuArrowLine                                .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ArrowLine;                 arrowLineContextItem               .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ArrowLine;
            mnuArrowUp                                  .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ArrowUp;                   arrowUpContextItem                 .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ArrowUp;
            mnuDiamond                                  .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Diamond;                   diamondContextItem                 .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Diamond;
            mnuDot                                      .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Dot;                       dotContextItem                     .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Dot;
            // The order of these lines does not matter between actions, because the clearing pass
            // has already removed every old shortcut. Only the pairing of item to table entry has
            // to be right.
            mnuExtendedLine                             .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ExtendedLine;              extendedLineContextItem            .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ExtendedLine;
            mnuFibonacciCircle                          .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.FibonacciCircle;           fibonacciCircleContextItem         .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.FibonacciCircle;
            mnuFibonacciExtensions                      .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.FibonacciExtensions;       fibonacciExtensionsContextItem     .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.FibonacciExtensions;
            mnuFibonacciRetracements                    .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.FibonacciRetracements;     fibonacciRetracementsContextItem   .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.FibonacciRetracements;
            // The table member is FibonacciTimeExtensions, plural, while both item fields use the
            // singular FibonacciTimeExtension. Search by the table member name when renaming
            // either side.
            mnuFibonacciTimeExtension                   .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.FibonacciTimeExtensions;   fibonacciTimeExtensionContextItem  .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.FibonacciTimeExtensions;
            mnuGannFan                                  .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.GannFan;                   gannFanContextItem                 .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.GannFan;
            mnuHorizontalLine                           .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.HorizontalLine;            horizontalLineContextItem          .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.HorizontalLine;
            mnuLine                                     .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Line;                      chartLineMenuItem                  .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Line;
            mnuRay                                      .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Ray;                       rayContextItem                     .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Ray;
            mnuRectangle                                .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Rectangle;                 rectangleContextItem               .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Rectangle;
            // The RemoveDrawingObjects entry feeds both mnuRemoveAllDrawObjects and
            // removeDrawingObjectsContextItem, even though the two field names differ.
            mnuRemoveAllDrawObjects                     .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.RemoveDrawingObjects;      removeDrawingObjectsContextItem    .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.RemoveDrawingObjects;
            mnuRuler                                    .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Ruler;                     rulerContextItem                   .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Ruler;
            // Snap-mode entries map one to one onto the four snap items and their MenuItem twins,
            // matching the pairs cleared above.
            mnuSnapModeBar                              .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.SnapModeBar;               snapModeBarMenuItem                .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.SnapModeBar;
            mnuSnapModeBarAndPrice                      .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.SnapModeBarAndPrice;       snapModeBarPriceMenuItem           .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.SnapModeBarAndPrice;
            mnuSnapModeDisabled                         .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.SnapModeDisabled;          snapModeDisabledMenuItem           .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.SnapModeDisabled;
            mnuSnapModePrice                            .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.SnapModePrice;             snapModePriceMenuItem              .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.SnapModePrice;
            mnuSquare                                   .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Square;                    squareContextItem                  .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Square;
            mnuStayInDrawMode                           .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.StayInDrawMode;            stayInDrawMode                     .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.StayInDrawMode;
            mnuText                                     .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Text;                      textContextItem                    .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Text;
            mnuTriangle                                 .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Triangle;                  triangleContextItem                .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Triangle;
            mnuTriangleDown                             .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.TriangleDown;              triangleDownContextItem            .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.TriangleDown;
            mnuTriangleUp                               .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.TriangleUp;                triangleUpContextItem              .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.TriangleUp;
            mnuVerticalLine                             .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.VerticalLine;              verticalLineContextItem            .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.VerticalLine;
            regressionChannel                           .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.RegressionChannel;         regressionChannelContextItem       .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.RegressionChannel;
            mnuTrendChannel                             .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.TrendChannel;              trendChannelContextItem            .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.TrendChannel;
            // mnuWidthPlus takes BarWidthPlus and mnuBarWidth takes BarWidthMinus. The spacing
            // items take BarSpacingMinus and BarSpacingPlus. Only the main menu carries these four
            // shortcuts.
            mnuWidthPlus                                .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.BarWidthPlus;
            mnuBarWidth                                 .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.BarWidthMinus;
            mnuSpacingMinus                             .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.BarSpacingMinus;
            mnuSpacingPlus                              .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.BarSpacingPlus;
            // Each cursor key goes to its mnu item and to the submenu entry at the matching index
            // (0 pointer, 1 cross hair, 2 global cross hair). The same ToolStripMenuItem
            // precondition as in the clearing pass applies here.
            mnuPointer                                  .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Pointer;                   (cursorMenuItem.DropDownItems[0] as ToolStripMenuItem).ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Pointer;
            mnuCrossHair                                .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.CrossHair;                 (cursorMenuItem.DropDownItems[1] as ToolStripMenuItem).ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.CrossHair;
            mnuGlobalCrossHair                          .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.GlobalCrossHair;           (cursorMenuItem.DropDownItems[2] as ToolStripMenuItem).ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.GlobalCrossHair;
            // These single items read table members whose names differ from the field names:
            // dataWindowMenuItem uses ShowDataBox and reloadHistoricalData uses
            // ReloadAllHistoricalData. The remaining items below follow their own table names.
            dataSeriesContextItem                       .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.DataSeries;
            dataWindowMenuItem                          .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ShowDataBox;
            emailImageContextItem                       .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.EmailImage;
            indicatorsMenuItem                          .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Indicators;
            printContextItem                            .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Print;
            propertiesContextItem                       .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Properties;
            reloadHistoricalData                        .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ReloadAllHistoricalData;
            reloadNinjaScript                           .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ReloadNinjaScript;
            saveAsImageContextItem                      .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.SaveAsImage;
            strategiesMenuItem                          .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.Strategies;
            zoomInMenuItem                              .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ZoomIn;
            // This is the last assignment. A new action needs a line in both passes, and a twin on
            // both sides if it has one in each menu, so that it is cleared and then assigned like
            // the others.
            zoomOutMenuItem                             .ShortcutKeys = (Keys)HotKeyManager.ChartHotKeys.ZoomOut;
        }
        #endregion
	}
}
