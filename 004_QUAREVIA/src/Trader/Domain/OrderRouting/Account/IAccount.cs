namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	public interface IAccount
	{
	}
}
