/*
 * Currencies with implicit values from zero in declaration order, and Unknown pinned at 99.
 */
namespace VeltaLia.Cbi
{
	public enum Currency
	{
		AustralianDollar,
		BritishPound,
		CanadianDollar,
		Euro,
		HongKongDollar,
		JapaneseYen,
		SwissFranc,
		UsDollar,
		KoreanWon,
		IndianRupee,
		SwedishKrona,
		MexicanPeso,
        BrasilianReal,
		SingaporeDollar,
		ChinaYuan,
		MalaysiaRinggit,
		ThailandBaht,
        TaiwanNewDollar,
        Unknown		= 99
	}
}
