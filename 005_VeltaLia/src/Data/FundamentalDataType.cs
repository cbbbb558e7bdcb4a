namespace VeltaLia.Data
{
	/// <summary>
	/// The fundamental values of an instrument (MasterInstrument fields of the same names) that a
	/// FundamentalDataEventArgs carries: dates as DateTimeValue, shares outstanding as LongValue,
	/// the rest as DoubleValue.
	/// </summary>
	public enum FundamentalDataType
	{
		AverageDailyVolume,
		Beta,
		CalendarYearHigh,
		CalendarYearHighDate,
		CalendarYearLow,
		CalendarYearLowDate,
		CurrentYearsEarningsPerShare,
		FiveYearsGrowthPercentage,
		High52Weeks,
		High52WeeksDate,
		HistoricalVolatility,
		Low52Weeks,
		Low52WeeksDate,
		NextYearsEarningsPerShare,
		PercentHeldByInstitutions,
		PriceEarningsRatio,
		SharesOutstanding
	}
}
