/*
 * Declares the read-write settings of a chart window used inside this assembly: colors and pens
 * for drawing, boolean options named for chart-trader and order-entry features, label format
 * strings per interval, and numeric spacing, quantity and refresh values. Every member is a plain
 * get/set property with no logic, so an implementer stores and returns each value as given.
 */
using System.Drawing;
using VeltaLia.Data;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Strategy;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Internal, so only code in this assembly can name it, and no public interface can list it as
	/// a base.
	/// </summary>
	internal interface IChartData
	{
		Color							ActionColor { get; set; }
		bool							AdvancedOptions { get; set; }
		
		bool							AlwaysOnTop { get; set; }
		/// <summary>
		/// Determines how the selected Atm Strategy is used during order entry
		/// </summary>
		AtmStrategySelectionMode		AtmStrategySelectionMode { get; set; }
		Color							AxisColor { get; set; }
		Color							BackColor { get; set; }
		int								BarMarginRight { get; set; }
		int								BarSpace { get; set; }
		/// <summary>
		/// A double, unlike the int BarSpace above, so it can hold fractional values; the interface
		/// declares no link between the two.
		/// </summary>
		double							BarSpaceIntern { get; set; }
		Color							BuyColor { get; set; }
		ChartCursor						ChartCursor { get; set; }
		bool							ChartObjectSelection { get; set; }
		
		/// <summary>
		/// Used to determine if the chart window was opened in the NT MR
		/// </summary>
		bool							ChartOpenedInMR { get; set; }
		
		bool							ChartTraderEnabled { get; set; }
		bool							ChartTraderSupported { get; set; }
		bool							ChartTraderVisible { get; set; }
		bool							ConfirmDirectEntry { get; set; }
		Color							CrossHairBuyColor { get; set; }
		Color							CrossHairLabelColor { get; set; }
		Color							CrossHairSellColor { get; set; }
		
		bool							DirectChartEntry { get; set; }
		Pen								EntryPricePen { get; set; }
		bool							EquidistantBars { get; set; }
		Font							Font { get; set; }
		bool							GlobalCrossHairScrolling { get; set; }
		Color							HighlightColor { get; set; }
		bool							HorizontalGridLines { get; set; }
		Pen								HorizontalGridLinesPen { get; set; }
		/// <summary>
		/// Plain strings, one per interval name, with no format checking at this level.
		/// </summary>
		string							LabelFormatDay { get; set; }
		string							LabelFormatMinute { get; set; }
		string							LabelFormatMonth { get; set; }
		string							LabelFormatSecond { get; set; }
		string							LabelFormatTick { get; set; }
		string							LabelFormatYear { get; set; }
		Pen								LimitOrderPen { get; set; }
		
		bool							OpenedRealtime { get; set; }
		/// <summary>
		/// A raw int rather than an enum, so the type admits any value, negatives included.
		/// </summary>
		int								OrderEntryMode { get; set; }
		int								OrderPercent { get; set; }
		bool							OrderPositionAutoScale { get; set; }
		/// <summary>
		/// Typed as CalculationMode, so it holds Percent (0), Price (1) or Ticks (2).
		/// </summary>
		CalculationMode					ParameterType { get; set; }
		/// <summary>
		/// Holds Currency (0), Percent (1) or Points (2).
		/// </summary>
		PerformanceUnit					PerformanceUnit { get; set; }
		Color							PriceMarkerInactive { get; set; }
		Pen								ProfitTargetPen { get; set; }
		/// <summary>
		/// A double, so fractional intervals such as 0.5 can be stored.
		/// </summary>
		double							RefreshSeconds { get; set; }
		int								ScaleQuantity { get; set; }
		Color							SellColor { get; set; }
		bool							ShowRealizedProfitLoss { get; set; }
		bool							ShowScrollBar { get; set; }
		Color							SimulationBackColor { get; set; }
		int								SimulatedOrderVolumeTrigger { get; set; }
		bool							SnapModeBar { get; set; }
		bool							SnapModePrice { get; set; }
		Pen								SplitterPen { get; set; }
		bool							StayInDrawMode { get; set; }
		/// <summary>
		/// Kept as a string, not a number; any parsing happens outside this interface.
		/// </summary>
		string							StopLimitOffset { get; set; }
		Pen								StopLimitOrderPen { get; set; }
		Pen								StopLossPen { get; set; }
		bool							StopMarketDefault { get; set; }
		Pen								StopMarketOrderPen { get; set; }
		bool							ToolBarEnabled { get; set; }
		
		bool							UseStopMarket { get; set; }
		bool							VerticalGridLines { get; set; }
		Pen								VerticalGridLinesPen { get; set; }
	}
}
