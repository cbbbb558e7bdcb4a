/*
 * Lists the data-server messages one instrument accepts, one method per message type: depth of
 * market, best bid/ask, trades, specials, master-table updates, corrections and indicative opens.
 */
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Takes the data server's quote messages for one instrument.
	/// </summary>
	public interface IQuoteReceiver
	{
		void ApplyDomQuote(DomQuote dom);
		void ApplyBestBidAsk(BestBidAsk bestBidAsk);
		void ApplyTrade(Trade trade);
		void ApplySpecial(Special special);
		void ApplyMasterTableUpdate(MTUpdateBase mtUpdate);
		void ApplyCorrection(QPCorrection correction);
		void ApplyIndicativeOpen(IndicativeOpen indicativeOpen);
	}
}
