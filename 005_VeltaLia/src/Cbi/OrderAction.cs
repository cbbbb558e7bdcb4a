/*
 * Order sides: buy, buy to cover, sell, and sell short.
 */
namespace VeltaLia.Cbi
{
	public enum OrderAction
	{
		Buy,
		BuyToCover,
		Sell,
		SellShort
	}
}
