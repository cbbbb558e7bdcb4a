/*
 * News sources with implicit values from zero in declaration order, so inserting a member shifts
 * the value of every member after it.
 */
using System.Runtime.InteropServices;

namespace VeltaLia.Data
{
	/// <summary>
	/// Hidden from COM clients.
	/// </summary>
	[ComVisible(false)]
	public enum NewsProvider
	{
		AfxCnf,
		AfxFocus,
		AfxUk,
		Asia,
		AssociatedPress,
		BusinessWire,
		Canada,
		Catalog,
		CbsMarketWatch,
		Commercial,
		Comtex,
		DailyFX,
		Default,
		DowJones,
		Dtn,
		DtnNewsBreak,
		EconomicNews,
		Europe,
		FirstCall,
		FuturesWorld,
		Google,
		InternetWire,
		JagNotes,
		KnightRidder,
		M2,
		MarketGuide,
		MarketNewsPub,
		MarketWire,
		MidnightTrader,
		PREuro,
		PRNewswire,
		PrimeZone,
		RealTimeTrader,
		Reuters,
		ReutersBasic,
		ReutersPremium,
		RssDailyFX,
		RssEconomicNews,
		RssFuturesWorld,
		RssGoogle,
		RssYahoo,
		RttProNews,
		TheFlyOnTheWall,
		Upi,
		Us,
		Usda,
		Yahoo,
		ZacksTrader
	}
}
