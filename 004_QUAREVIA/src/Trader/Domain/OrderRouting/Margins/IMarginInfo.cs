using System;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
	/// <summary>
	/// Margin figures of one account, as the gateway reports them.
	/// </summary>
	public interface IMarginInfo
	{
		event Action Changed;

		/// <summary>
		/// The account's own order routing settings, which value its positions for margins.
		/// </summary>
		IOrderRoutingSettings OrderRoutingSettings { get; }

		decimal? TotalMarginValue { get; }
		decimal? PurchasingPower { get; }
		decimal? CollateralBalance { get; }
		decimal? Ote { get; }
		decimal? Mvo { get; }
		bool IsDataAvailable { get; }

		void StartManuallyDataUpdate();
		void StartAutomaticDataUpdate();
		void Stop();
	}
}
