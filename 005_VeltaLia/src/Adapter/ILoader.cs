/*
 * Factory contract that builds an adapter for a given Connection.
 */
using VeltaLia.Cbi;

namespace VeltaLia.Adapter
{
	public interface ILoader
	{
		IAdapter Create(Connection connection);
	}
}
