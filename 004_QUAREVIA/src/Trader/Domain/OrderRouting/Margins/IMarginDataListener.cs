namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
	/// <summary>
	/// Receives the margin figures of the collateral reports the margin info queue gets.
	/// </summary>
	internal interface IMarginDataListener
	{
		void ProcessMarginDataResponse(int accountId, decimal? totalMargin, decimal? purchasingPower, decimal? profitLoss, string currency);
	}
}
